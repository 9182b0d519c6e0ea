/*
 * Records the results of matching and geocoding in cache projects, and turns source rows into
 * target rows that are stored, merged and read back in a fixed binary layout. ConvertToTarget
 * applies the transfer rules to one source row, using source columns, special codes resolved by
 * GetSpecialSourceValue, and geocoding results read through GetGcResults. StoreTargetRecord then
 * merges the row with earlier data through DoUpdateData, InitNewTargetLine, ReadTargetRecord and
 * CombineTarget, serializes it, and writes it in place or appends it. Every write method holds
 * _matchTargetSync, because they share the write positions, the position trees and the counters.
 * The readers must decode fields in exactly the order the writers produce them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Implementiert das <see cref="SymeLor.GeoMarketing.Interfaces.IDataImporter"/> Interface.
    /// </summary>
    internal partial class DataImporter : IDataImporter, IDisposable
    {
        #region Satzweises Schreiben
        /*
         * Hier kommen die Methoden zum Importieren einer einzelnenen Zeile
         * */

        /// <summary>
        /// Schreibt einen Match der Quelldaten mit den Zieldaten es <see cref="CachedBTree{TKey,TData}"/>.
        /// </summary>
        /// <param name="srcIndex">Index des Quelldatums.</param>
        /// <param name="matchedIndex">Index des Zieldatums.</param>
        /// <param name="geometry">Umriss als Rechteck.</param>
        private void StoreMatch(int srcIndex, int matchedIndex, Point[][] geometry)
        {
            // The lock guards _matchWritten, which is both the record number and the write offset;
            // two threads doing this work at the same time could get the same slot.
            ThreadSync.Enter(_matchTargetSync);
            try
            {
                // Match records are fixed-width slots in the match project, so record n starts at
                // n * _matchSize. For example, _matchWritten = 3 with _matchSize = 24 gives offset
                // 72. The cast to long comes before the multiply so that large record counts do
                // not overflow int.
                var position = (long)_matchWritten * _matchSize;

                // Each slot starts with two 4-byte ints: the source index at offset 0 and the
                // matched target index at offset 4.
                _cacheManager.WriteInt(_matchDataProjectId, position, srcIndex);
                _cacheManager.WriteInt(_matchDataProjectId, position + 4, matchedIndex);
                position += 8;

                // _matchSize decides how much of the outline is kept: 8 bytes holds only the index
                // pair, 16 adds one corner, and 24 adds both corners.
                if (_matchSize > 8)
                {
                    // Links oben ...
                    if (geometry != null)
                    {

                        // Only the first two points of the first ring of geometry are used, as the
                        // top-left and bottom-right corners; any other points are ignored.
                        _cacheManager.WriteInt(_matchDataProjectId, position, geometry[0][0].X);
                        _cacheManager.WriteInt(_matchDataProjectId, position + 4, geometry[0][0].Y);
                    }
                    else
                    {
                        // A null geometry still fills the slot with zeros, so the fixed record
                        // width holds and the following records stay aligned.
                        _cacheManager.WriteInt(_matchDataProjectId, position, 0);
                        _cacheManager.WriteInt(_matchDataProjectId, position + 4, 0);
                    }
                    position += 8;

                    // The second corner is written only when the slot is wider than 16 bytes, so a
                    // 16-byte slot holds the index pair plus the top-left point alone.
                    if (_matchSize > 16)
                    {
                        // ... und rechts unten.
                        if (geometry != null)
                        {

                            _cacheManager.WriteInt(_matchDataProjectId, position, geometry[0][1].X);
                            _cacheManager.WriteInt(_matchDataProjectId, position + 4, geometry[0][1].Y);
                        }
                        else
                        {
                            _cacheManager.WriteInt(_matchDataProjectId, position, 0);
                            _cacheManager.WriteInt(_matchDataProjectId, position + 4, 0);
                        }
                        position += 8;
                    }
                }

                // _matchings maps the source index to the record number, not to a byte offset; the
                // offset is found again by multiplying by _matchSize.
                _matchings.Insert(srcIndex, _matchWritten);
                _matchWritten++;

                // TotalMatches is raised with Interlocked even under the lock, so code that reads
                // or updates the counter without this lock still sees whole updates.
                Interlocked.Increment(ref _counts.TotalMatches);
                _counts.AddNewMatches();
                // Waiters on _matchTargetSync are signalled after each new match, while the lock
                // is still held, so they resume only after Exit in the finally block.
                ThreadSync.PulseAll(_matchTargetSync);
            }
            finally
            {
                ThreadSync.Exit(_matchTargetSync);
            }
        }

        /// <summary>
        /// Schreibt einen Match der Quelldaten in den Outputsatz für den Proportionaldatenrechner.
        /// </summary>
        /// <param name="srcIndex">Index des Quelldatums.</param>
        /// <param name="matchedIndex">Index des Zieldatums.</param>
        /// <param name="srcFraction">Anteil des Quellsatzes.</param>
        /// <param name="targetValue">Transferwert des Zielfeldes des Satzes.</param>
        private void StoreProportionalMatch(
            int srcIndex, int matchedIndex, double srcFraction, double targetValue)
        {
            ThreadSync.Enter(_matchTargetSync);
            try
            {
                // This layout always takes 24 bytes: two ints, then the source fraction as a
                // double at offset 8 and the transfer value at offset 16. _matchSize must
                // therefore be at least 24, or slots written one after another would overlap.
                var position = (long)_matchWritten * _matchSize;

                // Index
                _cacheManager.WriteInt(_matchDataProjectId, position, srcIndex);
                _cacheManager.WriteInt(_matchDataProjectId, position + 4, matchedIndex);
                _cacheManager.WriteDouble(_matchDataProjectId, position + 8, srcFraction);
                _cacheManager.WriteDouble(_matchDataProjectId, position + 16, targetValue);

                // The index entry and counters are handled exactly as in StoreMatch, so readers of
                // _matchings need not know which of the two methods wrote the slot.
                _matchings.Insert(srcIndex, _matchWritten);
                _matchWritten++;

                Interlocked.Increment(ref _counts.TotalMatches);
                _counts.AddNewMatches();
                ThreadSync.PulseAll(_matchTargetSync);
            }
            finally
            {
                ThreadSync.Exit(_matchTargetSync);
            }
        }
        /// <summary>
        /// Konvertiert die Daten der Quellzeilen in die Daten der Zielzeilen.
        /// </summary>
        /// <param name="index">Index in der Quelle.</param>
        /// <param name="targetIndex">Index im Ziel.</param>
        /// <param name="record">Quelldaten.</param>
        /// <param name="geometry">Umriss des Zieldatums.</param>
        /// <returns>
        /// Zieldatum mit angewendeten Transferregeln oder null falls das Datum weder auf Text noch auf Zahl
        /// gewandelt werden konnte.
        /// </returns>
        private object[] ConvertToTarget(int index, int targetIndex, object[] record, Point[] geometry)
        {
            // The result keeps one slot per transfer entry; any slot whose conversion throws stays
            // null, but the whole array is dropped in that case anyway.
            var target = new object[_sourceTargetTransfer.Length];
            var allOk = true;

            GeocodeResult? gc1 = null;
            GeocodeResult? gc2 = null;
            // Geocoding results are read from the cache only when some target column takes a value
            // from them, which saves a tree lookup per row otherwise.
            if (_targetUsesGcResult)
            {
                GetGcResults(index, ref gc1, ref gc2, geometry);
            }

            for (int i = 0; i < _targetColumns.Length; i++)
            {
                try
                {
                    // Non-string columns that aggregate by AddUp or WeightedMean are converted to
                    // Float even if the schema says Int. CombineTarget casts these values to
                    // double, and StoreTargetRecord stores such Int columns as doubles.
                    var targetType = _targetSchema[i].Type;
                    if (targetType != ColumnType.String)
                    {
                        if ((_targetColumns[i].Action == ImportAction.AddUp)
                            || (_targetColumns[i].Action == ImportAction.WeightedMean))
                        {
                            targetType = ColumnType.Float;
                        }
                    }
                    bool typeChanged = false;
                    // A source column index of zero or more picks a real source field, parsed with
                    // that source column's number format. A negative index is a special code
                    // handled by GetSpecialSourceValue.
                    if (_targetColumns[i].SourceColumnIndex >= 0)
                    {
                        target[i] = Column.ConvertToColumnType_TypeSafe(record[_targetColumns[i].SourceColumnIndex],
                            targetType,
                            _sourceSchema[_targetColumns[i].SourceColumnIndex].NumberFormat, true, out typeChanged);
                    }
                    else
                    {
                        // Special values have no source column, so the target column's number
                        // format is used to parse them instead.
                        target[i] = Column.ConvertToColumnType_TypeSafe(
                            GetSpecialSourceValue(
                                _targetColumns[i].SourceColumnIndex,
                                _targetColumns[i].TargetColumn, targetIndex, gc1, gc2, geometry),
                            targetType, _targetSchema[i].NumberFormat,
                            true, out typeChanged);
                    }
                    // A conversion that only succeeded by changing the type still counts as a
                    // failure. The loop goes on, so every bad column of the row gets its own error
                    // entry.
                    if (typeChanged)
                    {
                        allOk = false;
                        StoreError(ErrorDescription.ErrorType.TypeConversionError,
                            index, _targetColumns[i].SourceColumnIndex, 0);
                    }
                }
                catch
                {
                    // Exceptions from conversion or lookup are logged the same way as type
                    // changes, so one bad field never stops the other columns from being checked.
                    allOk = false;
                    StoreError(ErrorDescription.ErrorType.TypeConversionError,
                        index, _targetColumns[i].SourceColumnIndex, 0);
                }
            }

            // The row is accepted or rejected as a whole; callers get null when any column failed.
            return allOk ? target : null;
        }


        /// <summary>
        /// Liest die gespeicherten Geokodierungsergebnisse aus dem Cache. 
        /// </summary>
        private void GetGcResults(int index, ref GeocodeResult? gc1, ref GeocodeResult? gc2,
            Point[] geometry)
        {
            //  Wenn der Index kleiner Null ist, wurde programmatisch eine Quellzeile erzeugt.
            if (index < 0)
            {
                return;
            }
            // Without a position tree no geocoding results were stored, so both results stay null.
            if (_gcDataPositions == null)
            {
                return;
            }

            var found = false;
            // The tree gives the offset of the first stored result for this source index.
            // ReadGcResult moves position past each result it reads.
            var position = _gcDataPositions.Search(index, out found);
            if (!found)
            {
                return;
            }

            // The first result is read only for an address matcher that does not use the target
            // geometry. If it is skipped, the second result is read from the start offset instead.
            if ((_firstMatcher is AddressMatcher) && (!UseTargetGeometry(geometry, 0)))
            {
                gc1 = ReadGcResult(ref position);
            }
            if ((_secondMatcher != null) && (_secondMatcher is AddressMatcher)
                && (!UseTargetGeometry(geometry, 1)))
            {
                // Because position was passed by ref, the second result is read from just after
                // the first when both are present.
                gc2 = ReadGcResult(ref position);
            }
        }

        /// <summary>
        /// A point whose X and Y are both int.MaxValue marks that the matcher at that index uses
        /// the target geometry. Null or too-short arrays return false. For example, [(MaxValue,
        /// MaxValue)] gives true for index 0 and false for index 1.
        /// </summary>
        private bool UseTargetGeometry(Point[] geometry, int index)
        {
            if (geometry == null)
            {
                return false;
            }
            if (geometry.Length <= index)
            {
                return false;
            }
            return (geometry[index].X == int.MaxValue) && (geometry[index].Y == int.MaxValue);
        }
       
        /// <summary>
        /// Hilfsmethode zur Speicherung der Geokodierungsergebnisse im Cache.
        /// </summary>
        private long WriteGcResult(GeocodeResult gcResult, Geocoder.Geocoder gc)
        {
            // The shared _gcDataWritePosition is advanced here, so the same lock as the match and
            // target writes keeps concurrent writers from overlapping.
            ThreadSync.Enter(_matchTargetSync);
            try
            {
                // The start offset is returned before writing so the caller can store it in the
                // position tree that GetGcResults searches later.
                var result = _gcDataWritePosition;
                WriteStringToCache(_gcDataProjectId, gcResult.Country, ref _gcDataWritePosition);
                WriteStringToCache(_gcDataProjectId, gcResult.Postcode, ref _gcDataWritePosition);
                WriteStringToCache(_gcDataProjectId, gcResult.City, ref _gcDataWritePosition);
                WriteStringToCache(_gcDataProjectId, gcResult.District, ref _gcDataWritePosition);
                // Street and house number are stored as one string formatted by the geocoder, so
                // reading back gives the combined street address in Street and leaves no separate
                // house number.
                WriteStringToCache(_gcDataProjectId, gc.FormatStreetAddress(gcResult.Street, gcResult.HouseNumber),
                    ref _gcDataWritePosition);
                // Five strings are followed by three 4-byte quality values, 12 bytes in total,
                // which is why the position moves by 3 * 4.
                _cacheManager.WriteInt(_gcDataProjectId, _gcDataWritePosition, gcResult.AddressQuality);
                _cacheManager.WriteInt(_gcDataProjectId, _gcDataWritePosition + 4, gcResult.CityQuality);
                _cacheManager.WriteInt(_gcDataProjectId, _gcDataWritePosition + 8, gcResult.StreetQuality);
                _gcDataWritePosition += 3 * 4;

                return result;
            }
            finally
            {
                ThreadSync.Exit(_matchTargetSync);
            }
        }

        /// <summary>
        /// Hilfsmethode zum Lesen des Geokodierungsergebnisses im Cache.
        /// </summary>
        private GeocodeResult ReadGcResult(ref long position)
        {
            // Fields are read in the same order WriteGcResult writes them. HouseNumber is not
            // stored, so it keeps its default value.
            GeocodeResult result = default(GeocodeResult);
            result.Country = ReadStringFromCache(_gcDataProjectId, ref position);
            result.Postcode = ReadStringFromCache(_gcDataProjectId, ref position);
            result.City = ReadStringFromCache(_gcDataProjectId, ref position);
            result.District = ReadStringFromCache(_gcDataProjectId, ref position);
            // The combined street-and-house-number string from WriteGcResult ends up in Street.
            result.Street = ReadStringFromCache(_gcDataProjectId, ref position);
            result.AddressQuality = _cacheManager.ReadInt(_gcDataProjectId, position);
            result.CityQuality = _cacheManager.ReadInt(_gcDataProjectId, position + 4);
            result.StreetQuality = _cacheManager.ReadInt(_gcDataProjectId, position + 8);
            position += 12;

            return result;
        }

        /// <summary>
        /// Resolves a negative source column code to a value: a constant, a timestamp, an existing
        /// target value, or a field of the first (-16 to -24) or second (-32 to -40) geocoding
        /// result. Unknown codes, and cases without a usable value, give DBNull.Value.
        /// </summary>
        private object GetSpecialSourceValue(int specialColumnCode, IColumn targetColumn, int targetIndex, 
            GeocodeResult? firstGcResult, GeocodeResult? secondGcResult, Point[] geometry)
        {
            switch (specialColumnCode)
            {
                // Code -1 always yields 1; CombineTarget adds up values for this code, so each row
                // that is combined adds one.
                case -1:
                    return 1;
                // For a target index below zero the timestamp is returned, an empty string when no
                // target column is set, and otherwise the existing value of the target column at
                // targetIndex.
                case -2:
                    if (targetIndex < 0)
                    {
                        return _timestamp;
                    }
                    if (targetColumn == null)
                    {
                        return "";
                    }
                    return targetColumn[targetIndex];
                case -3:
                    return _timestamp;
                // Each geocoding field code follows the same steps: use the stored result if there
                // is one; otherwise keep the existing target value when the target geometry is
                // used for that matcher and the row exists; otherwise fall through to DBNull.
                case -16:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.AddressQuality;
                    }
                    // With no geocoding result but the target-geometry marker set, nothing was
                    // geocoded, so the existing target value is kept rather than cleared.
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    // Break leaves the switch, so the method returns DBNull.Value for this case.
                    break;
                case -17:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.CityQuality;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -18:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.StreetQuality;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -19:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.Postcode;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -20:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.City;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -21:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.District;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                // The city text is formatted by the first geocoder whose country code equals the
                // stored country, with an empty first argument. If no geocoder matches, the plain
                // city is returned.
                case -24:
                    if (firstGcResult.HasValue)
                    {
                        foreach (var geocoder in _firstMatchConfig.Geocoders)
                        {
                            if (geocoder.CountryCode.Equals(firstGcResult.Value.Country))
                            {
                                return geocoder.FormatCityAddress(string.Empty,
                                    firstGcResult.Value.City, firstGcResult.Value.District);
                            }
                        }
                        // This fallback also covers a null Country, since Equals with null returns
                        // false for every geocoder.
                        return firstGcResult.Value.City;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -22:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.Street;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -23:
                    if (firstGcResult.HasValue)
                    {
                        return firstGcResult.Value.Country;
                    }
                    if (UseTargetGeometry(geometry, 0))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                // Codes -32 to -40 mirror -16 to -24 but use the second result and the second
                // geometry marker, index 1.
                case -32:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.AddressQuality;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -33:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.CityQuality;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -34:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.StreetQuality;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -35:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.Postcode;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -36:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.City;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -37:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.District;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                // _secondMatchConfig is nullable here and is read through .Value; this code is
                // reached only when a second result exists, which GetGcResults reads only when a
                // second matcher is set.
                case -40:
                    if (secondGcResult.HasValue)
                    {
                        foreach (var geocoder in _secondMatchConfig.Value.Geocoders)
                        {
                            if (geocoder.CountryCode.Equals(secondGcResult.Value.Country))
                            {
                                return geocoder.FormatCityAddress(string.Empty,
                                    secondGcResult.Value.City, secondGcResult.Value.District);
                            }
                        }
                        return secondGcResult.Value.City;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -38:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.Street;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
                case -39:
                    if (secondGcResult.HasValue)
                    {
                        return secondGcResult.Value.Country;
                    }
                    if (UseTargetGeometry(geometry, 1))
                    {
                        if ((targetColumn != null) && (targetIndex >= 0))
                        {
                            return targetColumn[targetIndex];
                        }
                    }
                    break;
            }
            // DBNull.Value, not null, is returned, so ConvertToColumnType_TypeSafe gets the same
            // empty value a source field would give.
            return DBNull.Value;
        }

        /// <summary>
        /// Schreibt eine Quellzeile in die Zieldaten.
        /// </summary>
        /// <param name="targetIndex">Index der Zielzeile.</param>
        /// <param name="record">Quellzeile zum Schreiben.</param>
        private unsafe void StoreTargetRecord(int targetIndex, int sourceIndex, 
            Point[] position, object[] record, 
            double sourceFraction, double targetValue)
        {
            // The whole read-merge-write sequence runs under the lock, so the position tree, the
            // append offset, the preview table and the counters change together for each row.
            ThreadSync.Enter(_matchTargetSync);
            try
            {
                bool found = false;
                // One weight sum per target column; it stays zero unless a stored record is read
                // back with its sums or CombineTarget sets it.
                var weightSums = new double[_targetSchema.Length];
                // The tree maps a target index to the byte offset (Key) and the slot length
                // (Value) of the row stored earlier in the result project.
                var resultPosition = _resultDataPositions.Search(targetIndex, out found);
                if (!found)
                {
                    // Indices below zero or at or beyond the logical object count stand for rows
                    // that do not exist in the target layer yet.
                    var isOutsideTarget = ((targetIndex < 0) || (targetIndex >= _targetLayer.LogicalObjectCount_Impl));
                    if (_useCombinedTarget)
                    {
                        //Vorhandene Werte aus der Ausgangs-Umschlüsselungstabelle verwenden,
                        //falls es einen Eintrag gibt
                        var prevRecord = InitNewTargetLine(targetIndex);

                        // In combined mode, the first contribution to a row is merged with the
                        // layer's current values, or with an empty line for new rows, instead of
                        // replacing them.
                        if (DoUpdateData(targetIndex, true))
                        {
                            record = CombineTarget(prevRecord, record, isOutsideTarget, sourceFraction, targetValue, weightSums);
                        }
                    }
                    else if (!DoUpdateData(targetIndex, true))
                    {
                        // Without update permission, the incoming record is dropped and the
                        // layer's current values are stored instead, so existing data stays
                        // unchanged.
                        record = InitNewTargetLine(targetIndex);
                    }
                    else if (isOutsideTarget)
                    {
                        // The result is discarded here; the call is made only so that
                        // InitNewTargetLine raises _newObjectCount for this new row.
                        InitNewTargetLine(targetIndex);
                    }
                    if (isOutsideTarget)
                    {
                        if (_advancedGeocodeSettings.CreateNewObjects)
                        {
                            // The counters change only on the first store of a target index,
                            // because this block runs only when the tree has no entry yet.
                            Interlocked.Increment(ref _counts.TargetRowsCreated);
                        }
                    }
                    else
                    {
                        if (_advancedGeocodeSettings.UpdateData || _advancedGeocodeSettings.UpdatePosition)
                        {
                            Interlocked.Increment(ref _counts.TargetRowsChanged);
                        }
                        if (_advancedGeocodeSettings.DeleteUnmatchedObjects
                            && !(_advancedGeocodeSettings.CreateOnMatch)
                            && (_importMode != DataImportMode.GeocodingOnly))
                        {
                            // A matched existing row is taken off the deleted count once, on its
                            // first store, when unmatched objects are to be deleted.
                            Interlocked.Decrement(ref _counts.TargetRowsDeleted);
                        }
                    }


                }
                else if (_useCombinedTarget)
                {
                    // Later contributions in combined mode read the stored row together with its
                    // weight sums, so weighted means and maximum transfer values continue from the
                    // earlier state.
                    var prevRecord = ReadTargetRecord(resultPosition.Key, weightSums);

                    if (DoUpdateData(targetIndex, false))
                    {
                        record = CombineTarget(prevRecord, record, false, sourceFraction, targetValue, weightSums);
                    }
                }
                else if (!DoUpdateData(targetIndex, false))
                {
                    // Without update permission, the stored row is written again unchanged instead
                    // of the new record.
                    record = ReadTargetRecord(resultPosition.Key, weightSums);
                }

                var targetData = default(byte[]);
                using (var memory = new MemoryStream())
                using (var writer = new BinaryWriter(memory))
                {
                    for (int i = 0; i < record.Length; i++)
                    {
                        // Row layout: strings as an Int32 byte count plus UTF-8 bytes, Int columns
                        // as Int32 with Int32.MinValue for null, and Float columns as doubles with
                        // NaN for null. ReadTargetRecord decodes the same order.
                        switch (_targetSchema[i].Type)
                        {
                            case ColumnType.String:
                                if ((record[i] == null) || Convert.IsDBNull(record[i]))
                                {
                                    writer.Write((Int32)0);
                                }
                                else
                                {
                                    // A null or DBNull string is written as length 0, so it reads
                                    // back as the empty-string case of ReadStringFromCache rather
                                    // than as null.
                                    var txt = Encoding.UTF8.GetBytes((string)record[i]);
                                    writer.Write((Int32)(txt.Length));
                                    writer.Write(txt);
                                    // The maximum is tracked in characters, not in UTF-8 bytes, so
                                    // a string of 3 characters that takes 6 bytes counts as 3.
                                    _maxStringLengths[i] = Math.Max(_maxStringLengths[i],
                                        ((string)record[i]).Length);
                                }
                                break;
                            case ColumnType.Int:
                                // Aggregated Int columns are stored as doubles, matching the Float
                                // type that ConvertToTarget gave them; both ReadTargetRecord
                                // overloads make the same choice when reading.
                                if ((_targetColumns[i].Action == ImportAction.AddUp)
                                    || (_targetColumns[i].Action == ImportAction.WeightedMean))
                                {
                                    if ((record[i] == null) || Convert.IsDBNull(record[i]))
                                    {
                                        writer.Write(Double.NaN);
                                    }
                                    else
                                    {
                                        writer.Write(Convert.ToDouble(record[i]));
                                    }
                                }
                                else
                                {
                                    if ((record[i] == null) || Convert.IsDBNull(record[i]))
                                    {
                                        // Int32.MinValue is the null marker, so a real value of
                                        // Int32.MinValue reads back as null.
                                        writer.Write((Int32)Int32.MinValue);
                                    }
                                    else
                                    {
                                        writer.Write((Int32)record[i]);
                                    }
                                }
                                break;
                            case ColumnType.Float:
                                if ((record[i] == null) || Convert.IsDBNull(record[i]))
                                {
                                    writer.Write(Double.NaN);
                                }
                                else
                                {
                                    writer.Write((Double)record[i]);
                                }
                                break;
                        }
                    }

                    // All weight sums follow the column values, 8 bytes each, one per target
                    // column; the geometry reader skips them with a fixed 8 * column count.
                    foreach (var value in weightSums)
                    {
                        writer.Write(value);
                    }

                    // The trailer depends on the mode. Geocoding with source geometry stores the
                    // 4-byte source index; other Geocoding stores one point (8 bytes); MatchMatrix
                    // stores two points (16 bytes); other modes store nothing.
                    switch (_importMode)
                    {
                        case DataImportMode.Geocoding:
                            if (_firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
                            {
                                writer.Write(sourceIndex);
                            }
                            else
                            {
                                writer.Write(position[0].X);
                                writer.Write(position[0].Y);
                            }
                            break;
                        case DataImportMode.MatchMatrix:
                            writer.Write(position[0].X);
                            writer.Write(position[0].Y);
                            writer.Write(position[1].X);
                            writer.Write(position[1].Y);
                            break;
                    }

                    writer.Flush();
                    targetData = memory.ToArray();
                    // A row is rewritten in place only if it fits the old slot. The tree keeps the
                    // old length, so the slot's capacity does not shrink after a shorter rewrite.
                    if (found && (targetData.Length <= resultPosition.Value))
                    {
                        fixed (byte* ptr = targetData)
                        {
                            _cacheManager.WriteFrom(_resultDataProjectId, resultPosition.Key, ptr, targetData.Length);
                        }
                    }
                    else
                    {
                        // A row that is new or has grown is appended at the end and the tree entry
                        // is replaced. For example, an old 40-byte slot and new 44-byte data give
                        // an append, and the old 40 bytes are no longer referenced.
                        _resultDataPositions.Insert(targetIndex,
                            new KeyValuePair<long, int>(_resultWritePosition, targetData.Length));
                        fixed (byte* ptr = targetData)
                        {
                            _cacheManager.WriteFrom(_resultDataProjectId, _resultWritePosition, ptr, targetData.Length);
                        }
                        _resultWritePosition += targetData.Length;
                    }

                }

                // The preview table shows at most _previewSize target rows. Rows already shown are
                // updated; new ones are added only while there is room.
                if (_resultDataStore != null)
                {
                    if (_resultDataSetPositions.ContainsKey(targetIndex))
                    {
                        var cnt = _resultDataSetPositions[targetIndex];
                        _resultDataStore.ChangeRow(cnt, GetFullTargetRow(targetIndex),
                            ((targetIndex < 0) || (targetIndex >= _targetLayer.PhysicalObjectCount_Impl)));
                    }
                    else if (_resultDataSetPositions.Count < _previewSize)
                    {
                        // The row number is taken before AddRow, so it is the index the new row
                        // gets at the end of BackTable.
                        _resultDataSetPositions[targetIndex] = _resultDataStore.BackTable.Rows.Count;
                        _resultDataStore.AddRow(GetFullTargetRow(targetIndex),
                            ((targetIndex < 0) || (targetIndex >= _targetLayer.PhysicalObjectCount_Impl)));
                    }
                }

                // TotalTargeted counts every call, including repeat stores of the same target
                // index, unlike the created and changed counters.
                Interlocked.Increment(ref _counts.TotalTargeted);
            }
            finally
            {
                ThreadSync.Exit(_matchTargetSync);
            }
        }

        /// <summary>
        /// Gibt an, ob die bestehenden Daten des Zielsatzes überschrieben werden sollen, oder nur bei neuen Sätzen.
        /// </summary>
        private bool DoUpdateData(int targetIndex, bool newRecord)
        {
            // Decides whether incoming data may replace a target row's values: always in
            // GeocodingOnly mode or when UpdateData is set; otherwise only for new rows outside
            // the layer, on their first store.
            if (_importMode == DataImportMode.GeocodingOnly)
            {
                return true;
            }
            if (_advancedGeocodeSettings.UpdateData)
            {
                return true;
            }
            // For example, with UpdateData off, an existing layer row 5 gives false, and a row at
            // index -1 gives true only when newRecord is true.
            if ((targetIndex < 0) || (targetIndex >= _targetLayer.LogicalObjectCount_Impl))
            {
                return newRecord;
            }
            return false;
        }
        
        /// <summary>
        /// Liest eine bereits vorhandene Zielzeile ein oder initialisiert eine leere Zeile.
        /// </summary>
        /// <param name="targetIndex">Zeilenindex im Zielsatz.</param>
        /// <returns>Explizite Zeile.</returns>
        private object[] GetTargetLine(int targetIndex)
        {
            // Passing null for weightSums reads only the column values; the stored weight sums are
            // not read.
            bool found = false;
            var position = _resultDataPositions.Search(targetIndex, out found);
            if (found)
            {
                return ReadTargetRecord(position.Key, null);
            }
            return InitNewTargetLine(targetIndex);
        }

        /// <summary>
        /// Liest eine bereits vorhandene Zielzeile ein.
        /// </summary>
        /// <param name="position">Position der Zeile im Datencache.</param>
        /// <param name="weightSums">[Optional]. Sammlung gewichteter Summen, falls die Daten als kombiniertes Resultat 
        /// eingelesen werden sollen.</param>
        /// <returns>Explizite Zeile.</returns>
        private object[] ReadTargetRecord(long position, double[] weightSums)
        {
            // Decodes the layout written by StoreTargetRecord, turning the NaN and Int32.MinValue
            // markers back into null. When weightSums is given, it is filled from the sums that
            // follow the columns.
            var record = new object[_targetSchema.Length];
            for (int i = 0; i < record.Length; i++)
            {
                switch (_targetSchema[i].Type)
                {
                    case ColumnType.String:
                        record[i] = ReadStringFromCache(_resultDataProjectId, ref position);
                        break;
                    // Aggregated Int columns were written as doubles, so they are read as 8 bytes
                    // here; reading them as 4-byte ints would shift every later field.
                    case ColumnType.Int:
                        if ((_targetColumns[i].Action == ImportAction.AddUp)
                            || (_targetColumns[i].Action == ImportAction.WeightedMean))
                        {
                            var number = _cacheManager.ReadDouble(_resultDataProjectId, position);
                            position += sizeof(double);
                            if (Double.IsNaN(number))
                            {
                                record[i] = null;
                            }
                            else
                            {
                                record[i] = number;
                            }
                        }
                        else
                        {
                            var numberInt = _cacheManager.ReadInt(_resultDataProjectId, position);
                            position += sizeof(int);
                            if (numberInt == Int32.MinValue)
                            {
                                record[i] = null;
                            }
                            else
                            {
                                record[i] = numberInt;
                            }
                        }

                        break;
                    case ColumnType.Float:
                        var value = _cacheManager.ReadDouble(_resultDataProjectId, position);
                        position += sizeof(double);
                        if (Double.IsNaN(value))
                        {
                            record[i] = null;
                        }
                        else
                        {
                            record[i] = value;
                        }
                        break;
                }
            }
            // Without weightSums the position is not moved past the sums; this is enough only
            // because nothing after them is read in this overload.
            if (weightSums != null)
            {
                for (int i = 0; i < weightSums.Length; i++)
                {
                    weightSums[i] = _cacheManager.ReadDouble(_resultDataProjectId, position);
                    position += sizeof(double);
                }
            }
            return record;
        }

        /// <summary>
        /// Liest eine Zeile des Zieldatensatzes als Quellzeile.
        /// </summary>
        /// <param name="position">Position im Datencache.</param>
        /// <returns>Quellzeile.</returns>
        private object[] ReadTargetRecord(long position, out Point[][] geometry)
        {
            // Same column decoding as the other overload, but it also rebuilds the stored geometry
            // from the trailer, so a stored target row can be used as a source row.
            var record = new object[_targetSchema.Length];
            for (int i = 0; i < record.Length; i++)
            {
                switch (_targetSchema[i].Type)
                {
                    case ColumnType.String:
                        record[i] = ReadStringFromCache(_resultDataProjectId, ref position);
                        break;
                    case ColumnType.Int:
                        if ((_targetColumns[i].Action == ImportAction.AddUp)
                            || (_targetColumns[i].Action == ImportAction.WeightedMean))
                        {
                            var number = _cacheManager.ReadDouble(_resultDataProjectId, position);
                            position += sizeof(double);
                            if (Double.IsNaN(number))
                            {
                                record[i] = null;
                            }
                            else
                            {
                                record[i] = number;
                            }
                        }
                        else
                        {
                            var numberInt = _cacheManager.ReadInt(_resultDataProjectId, position);
                            position += sizeof(int);
                            if (numberInt == Int32.MinValue)
                            {
                                record[i] = null;
                            }
                            else
                            {
                                record[i] = numberInt;
                            }
                        }

                        break;
                    case ColumnType.Float:
                        var value = _cacheManager.ReadDouble(_resultDataProjectId, position);
                        position += sizeof(double);
                        if (Double.IsNaN(value))
                        {
                            record[i] = null;
                        }
                        else
                        {
                            record[i] = value;
                        }
                        break;
                }
            }
            // Skips the weight sums, which are always written as one double per target column, to
            // reach the position trailer.
            position += 8 * _targetSchema.Length;
            switch (_importMode)
            {
                case DataImportMode.Geocoding:
                    if (_firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
                    {
                        // In source-geometry mode only the source index was stored, so the outline
                        // is looked up again through GetSourceGeometry.
                        geometry = GetSourceGeometry(_cacheManager.ReadInt(_resultDataProjectId, position));
                    }
                    else
                    {
                        geometry = new Point[][]
                        {
                            new Point[] 
                            { 
                                new Point(_cacheManager.ReadInt(_resultDataProjectId, position),
                                    _cacheManager.ReadInt(_resultDataProjectId, position+4))
                            } 
                        };
                    }
                    break;
                case DataImportMode.MatchMatrix:
                    geometry = new Point[][]
                    {
                        new Point[] 
                        {
                            new Point(_cacheManager.ReadInt(_resultDataProjectId, position),
                                _cacheManager.ReadInt(_resultDataProjectId, position+4)),
                            new Point(_cacheManager.ReadInt(_resultDataProjectId, position+8),
                                _cacheManager.ReadInt(_resultDataProjectId, position+12))
                        } 
                    };
                    break;
                default:
                    // Modes without a trailer give no geometry.
                    geometry = null;
                    break;
            }
            return record;
        }

        /// <summary>
        /// Aggregiert die alten Daten und die neuen Transferwerte.
        /// </summary>
        /// <param name="record">Aktuelle Zeile.</param>
        /// <param name="prevRecord">Zeile des zuvor importierten Daten.</param>
        /// <returns>Daten zum Erzeugen eines Zieldatums.</returns>
        private object[] CombineTarget(object[] prevRecord, object[] record, bool isNew, 
            double sourceFraction, double targetValue, double[] weightSums)
        {
            // Merges the new record into the earlier row column by column: a -2 column and the
            // aggregation actions use both rows, other columns take the new value. A null or
            // DBNull new value keeps the previous one for each rule except MaxTargetValue and the
            // default.
            var result = new object[record.Length];
            for (int i = 0; i < record.Length; i++)
            {
                // For code -2 the first contribution to a new row sets the value, and later
                // contributions keep it.
                if (_targetColumns[i].SourceColumnIndex == -2)
                {
                    if (isNew)
                        result[i] = record[i];
                    else
                        result[i] = prevRecord[i];
                }
                else if (_targetColumns[i].SourceColumnIndex == -1)
                {
                    // Code -1 columns are added up without the source fraction, so their value
                    // grows by the new value, 1 when it comes from GetSpecialSourceValue.
                    if ((record[i] == null) || (Convert.IsDBNull(record[i])))
                    {
                        result[i] = prevRecord[i];
                    }
                    else if ((prevRecord[i] == null) || (Convert.IsDBNull(prevRecord[i])))
                    {
                        result[i] = (double)record[i];
                    }
                    else
                    {
                        result[i] = (double)prevRecord[i] + (double)record[i];
                    }
                }
                else if ((_targetSchema[i].Type != ColumnType.String)
                    && (_targetColumns[i].Action == ImportAction.AddUp))
                {
                    // AddUp adds the source fraction's share of the new value. For example,
                    // previous 10, new 4 and fraction 0.25 give 10 + 1 = 11.
                    if ((record[i] == null) || (Convert.IsDBNull(record[i])))
                    {
                        result[i] = prevRecord[i];
                    }
                    else if ((prevRecord[i] == null) || (Convert.IsDBNull(prevRecord[i])))
                    {
                        // With no previous value the sum starts from the fractional share alone,
                        // not from the full new value.
                        result[i] = sourceFraction * (double)record[i];
                    }
                    else
                    {
                        result[i] = (double)prevRecord[i] + sourceFraction * (double)record[i];
                    }
                }
                else if ((_targetSchema[i].Type != ColumnType.String)
                    && (_targetColumns[i].Action == ImportAction.WeightedMean))
                {
                    // WeightedMean keeps a running mean with the transfer values as weights;
                    // weightSums holds the weight total so far, read back through
                    // ReadTargetRecord.
                    if ((record[i] == null) || (Convert.IsDBNull(record[i])))
                    {
                        result[i] = prevRecord[i];
                    }
                    else if ((prevRecord[i] == null) || (Convert.IsDBNull(prevRecord[i])))
                    {
                        result[i] = record[i];
                        weightSums[i] = targetValue;
                    }
                    else
                    {
                        // For example, weight total 2, previous mean 5, weight 3 and new value 10
                        // give total 5 and a mean of 0.4 * 5 + 0.6 * 10 = 8; the stored weight
                        // total becomes 5.
                        var total = weightSums[i] + targetValue;
                        result[i] = (weightSums[i] / total) * (double)prevRecord[i]
                            + (targetValue / total) * (double)record[i];
                        weightSums[i] = total;
                    }
                }
                else if (_targetColumns[i].Action == ImportAction.Max)
                {
                    if ((record[i] == null) || (Convert.IsDBNull(record[i])))
                    {
                        result[i] = prevRecord[i];
                    }
                    else if ((prevRecord[i] == null) || (Convert.IsDBNull(prevRecord[i])))
                    {
                        result[i] = record[i];
                    }
                    else
                    {
                        // Max and Min compare the boxed values through IComparable, so both sides
                        // must be of the same runtime type.
                        if (((IComparable)record[i]).CompareTo(prevRecord[i]) > 0)
                        {
                            result[i] = record[i];
                        }
                        else
                        {
                            result[i] = prevRecord[i];
                        }
                    }
                }
                else if (_targetColumns[i].Action == ImportAction.Min)
                {
                    if ((record[i] == null) || (Convert.IsDBNull(record[i])))
                    {
                        result[i] = prevRecord[i];
                    }
                    else if ((prevRecord[i] == null) || (Convert.IsDBNull(prevRecord[i])))
                    {
                        result[i] = record[i];
                    }
                    else
                    {
                        if (((IComparable)record[i]).CompareTo(prevRecord[i]) < 0)
                        {
                            result[i] = record[i];
                        }
                        else
                        {
                            result[i] = prevRecord[i];
                        }
                    }
                }
                else if (_targetColumns[i].Action == ImportAction.MaxTargetValue)
                {
                    // MaxTargetValue keeps the value from the contribution with the largest
                    // transfer value so far, which weightSums stores. On a tie the earlier value
                    // stays.
                    if (weightSums[i] < targetValue)
                    {
                        result[i] = record[i];
                        weightSums[i] = targetValue;
                    }
                    else
                    {
                        result[i] = prevRecord[i];
                    }
                }
                else
                {
                    // All other actions overwrite with the new value, even when it is null.
                    result[i] = record[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Initialisiert eine neue Zielzeile.
        /// </summary>
        private object[] InitNewTargetLine(int targetIndex)
        {
            // Rows outside the layer start as all nulls, so every aggregation in CombineTarget
            // starts from the first contribution.
            var result = new object[_targetSchema.Length];
            if ((targetIndex < 0) || (targetIndex >= _targetLayer.LogicalObjectCount_Impl))
            {
                // Each call for a row outside the layer counts one more new object;
                // StoreTargetRecord calls it only when the tree has no entry yet.
                _newObjectCount++;
                return result;
            }

            // targetIndex is in sorted order, while the target column values are indexed by the
            // unsorted index, so it is mapped first.
            var unsortedIndex = _targetLayer.SortedIndexToUnsortedIndex_Impl(targetIndex);
            for (int i = 0; i < _targetColumns.Length; i++)
            {
                // Columns with ClearBeforeImport or WeightedMean start as null, so a weighted mean
                // starts from the first incoming value instead of an unweighted old one.
                if ((_targetColumns[i].TargetColumn != null)
                    && !_targetColumns[i].ClearBeforeImport 
                    && (_targetColumns[i].Action != ImportAction.WeightedMean))
                {
                    object value = _targetColumns[i].TargetColumn[unsortedIndex];
                    // AddUp values from Int columns are turned into doubles here, because
                    // CombineTarget casts them to double when adding.
                    if ((_targetColumns[i].Action == ImportAction.AddUp)
                        || (_targetColumns[i].Action == ImportAction.WeightedMean))
                    {
                        if (_targetSchema[i].Type == ColumnType.Int)
                        {
                            value = Convert.ToDouble(value);
                        }
                    }
                    result[i] = value;
                }
            }
            return result;
        }

        #endregion
    }
}
