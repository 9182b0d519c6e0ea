/*
 * Computes statistics and manages display settings for one column of a layer, and moves the
 * column's fixed-length records in place when its length changes. Most public members follow the
 * same pattern. They throw if disposed, start a transaction through the layer, and take a read
 * lock (getters and statistics) or a write lock (setters). CommitTransaction runs in finally on
 * every path, and RollbackTransaction runs before it when an exception escapes. The cached sum,
 * minimum and maximum are read only after UpdateCookie.Resolve has run for a dirty column, and the
 * minimum and maximum are recomputed by RecalcStats when they hold a marker value, while the
 * CalcStat methods scan object values directly. The width, name, decimals, prefix and suffix
 * setters fire a before and after EventHub event around SaveObjectMemento, then pass the new value
 * to every column in ColsAboveForFormats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public unsafe partial class Column : IUndoSubject, Interfaces.IColumn
    {
        /// <summary>
        /// Moves every record of this column's data block in place, from slots of oldLength+1 chars
        /// (2*(oldLength+1) bytes) to slots of newLength+1 chars. Record k starts
        /// sizeof(RGX_BlockHeader) + 2*(length+1)*k bytes after _dataOffset. The caller supplies
        /// the open transaction, and the whole old region is saved to it as raw undo data before
        /// any record moves.
        /// </summary>
        private void ReformatData(int oldLength, int newLength, Transaction ta)
        {
            // With no physical objects there is nothing to move, so no undo data is saved and no
            // progress is shown.
            if (_layer.PhysicalObjectCount_Impl == 0)
            {
                return;
            }
            // The saved range covers the old layout: for 3 objects with oldLength 4 it is 2*3*5 =
            // 30 bytes, starting right after the block header.
            ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), 2L * _layer.PhysicalObjectCount_Impl * (oldLength + 1));

            // Sized to one record of the shorter layout. When widening it holds a whole old record
            // of 2*oldLength+2 bytes. When narrowing, its last char is never read into and keeps
            // the '\0' from array creation, which becomes the trailing char of each new record
            // written.
            char [] buf = new char[Math.Min(oldLength, newLength) + 1];
            // The progress range runs from 0 to the physical object count; the event parameter
            // created from it reports the steps and carries the Cancelled flag checked in both
            // loops.
            Progress progress = new Progress("Progress_ChangeColumnLength", 0, _layer.PhysicalObjectCount_Impl, 0);
            EventProgressParam p = ((IProgress)_layer.Project.Backend).CreateProgress(progress);
            p.FireStart();
            try
            {
                // Pinning the buffer once gives ReadTo and WriteFrom a fixed pointer for every
                // byte copy in the loop.
                fixed (char* pbuf = buf)
                {
                    if (oldLength < newLength)
                    {
                        // The count handed to AllocationHint is the larger of the stored object
                        // count and ObjectCountHint; offsets it reports in d are passed to
                        // UpdateXmlOffsets only for layers stored in XML, and this happens before
                        // any record is moved.
                        Dictionary<string, long> d = new Dictionary<string, long>();
                        AllocationHint(Math.Max(_layer.PhysicalObjectCount_Impl, _layer.ObjectCountHint), d);
                        if (d.Count > 0 && _layer.StoredInXml)
                        {
                            ((Project)_layer.Project).UpdateXmlOffsets(_layer.DataOffset, _layer.Key, d);
                        }
                        // Walks backwards because each new slot is larger, so copying a record to
                        // its higher new offset would otherwise overwrite records not yet read;
                        // record 0 starts at the same offset in both layouts, so the loop stops at
                        // 1. Example: with oldLength 4 and newLength 10, off 5 reads 10 bytes at
                        // header+50 and writes them at header+110.
                        for (int off = _layer.PhysicalObjectCount_Impl - 1; off >= 1; off--)
                        {
                            // With 4 objects the steps reported are 0, 1 and 2 for off 3, 2 and 1.
                            p.FireStep(_layer.PhysicalObjectCount_Impl - 1 - off);
                            if (p.Cancelled)
                            {
                                // Cancelling stops the move partway; the finally block still
                                // resets the progress.
                                throw new TransactionCancelledException();
                            }
                            ((Project)_layer.Project).ReadTo(_dataOffset, (long)sizeof(RGX_BlockHeader) + 2L * (long)(oldLength + 1) * (long)off, pbuf, 2 * oldLength + 2, _layer.Key);
                            ((Project)_layer.Project).WriteFrom(_dataOffset, (long)sizeof(RGX_BlockHeader) + 2L * (long)(newLength + 1) * (long)off, pbuf, 2 * oldLength + 2, _layer.Key);
                        }
                    }
                    else
                    {
                        // Only the first newLength chars of each old record are read; the rest of
                        // the old content is cut off.
                        int l = 2 * newLength;
                        // A nullable column shrunk to length 0 still reads its one char, because
                        // that char carries the null marker tested below; a non-nullable column
                        // shrunk to 0 reads nothing and writes only the '\0' left in the buffer.
                        if (newLength == 0 && _nullable)
                        {
                            l = 2;
                        }
                        // Walks forwards because each new slot is smaller, so a write at the lower
                        // new offset never reaches a record still to be read. Example: with
                        // oldLength 10 and newLength 4, off 3 reads 8 bytes at header+66 and
                        // writes 10 bytes at header+30, the last 2 being the buffer's zero char.
                        for (int off = 0; off < _layer.PhysicalObjectCount_Impl; off++)
                        {
                            // This step value rises with off, as in the widening path.
                            p.FireStep(off);
                            if (p.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            ((Project)_layer.Project).ReadTo(_dataOffset, (long)sizeof(RGX_BlockHeader) + (long)(2 * (oldLength + 1)) * (long)off, pbuf, l, _layer.Key);
                            // l is 2 here only when the column is nullable, since a non-nullable
                            // column shrunk to 0 has l set to 0.
                            if (newLength == 0 && l == 2)
                            {
                                // keep the null indicator, clear any other content
                                if (*pbuf != (char)0xffff)
                                {
                                    *pbuf = '\0';
                                }
                            }
                            ((Project)_layer.Project).WriteFrom(_dataOffset, (long)sizeof(RGX_BlockHeader) + (long)(2 * (newLength + 1)) * (long)off, pbuf, 2 * newLength + 2, _layer.Key);
                        }
                    }
                }
            }
            finally
            {
                // Runs on success, on cancellation and on any exception from the copies, so the
                // progress display is ended in each case.
                p.FireReset();
            }
        }

        /// <summary>
        /// Returns the cached sum of non-null values for numeric columns, and 0 for String and
        /// Recording columns or when every logical object is null. The catch rolls back and
        /// rethrows, and the finally then still calls CommitTransaction, so each
        /// StartAndGetTransaction is followed by a CommitTransaction call on every path, the early
        /// returns included.
        /// </summary>
        public decimal ColumnSum
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return 0;
                    }
                    // When _isDirty is set, UpdateCookie.Resolve runs for this column before the
                    // cached fields below are read; keep it ahead of those reads.
                    if (_isDirty)
                    {
                        t.UpdateCookie.Resolve(this, t);
                    }
                    // Logical count minus null count is the number of objects holding a value;
                    // with none, 0 is returned instead of the cached sum.
                    if (_layer.LogicalObjectCount_Impl - _nullObjectCount == 0)
                    {
                        return 0;
                    }
                    return _columnSum;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        public decimal Average
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return 0;
                    }
                    if (_isDirty)
                    {
                        t.UpdateCookie.Resolve(this, t);
                    }
                    if (_layer.LogicalObjectCount_Impl - _nullObjectCount == 0)
                    {
                        return 0;
                    }
                    // Decimal division of the cached sum by the number of non-null objects: a sum
                    // of 10 over 4 objects with 1 null gives 10/3 = 3.3333; the zero check above
                    // keeps this from throwing DivideByZeroException.
                    return _columnSum / (_layer.LogicalObjectCount_Impl - _nullObjectCount);
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Uses the same checks as ColumnSum. A cached _minimum equal to decimal.MinValue means it
        /// is unknown, and RecalcStats runs before it is returned. Only that one marker is tested
        /// here, while Maximum tests two.
        /// </summary>
        public decimal Minimum
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return 0;
                    }
                    if (_isDirty)
                    {
                        t.UpdateCookie.Resolve(this, t);
                    }
                    if (_layer.LogicalObjectCount_Impl - _nullObjectCount == 0)
                    {
                        return 0;
                    }
                    if (_minimum == decimal.MinValue)
                    {
                        RecalcStats();
                    }
                    return _minimum;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The cached maximum uses the decimal.MaxValue marker (set when the current maximum was
        /// deleted or updated away) or decimal.MinValue to signal a lazy recalculation.
        /// </summary>
        public decimal Maximum
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return 0;
                    }
                    if (_isDirty)
                    {
                        t.UpdateCookie.Resolve(this, t);
                    }
                    if (_layer.LogicalObjectCount_Impl - _nullObjectCount == 0)
                    {
                        return 0;
                    }
                    // Either marker triggers RecalcStats; any other value is returned as cached.
                    if (_maximum == decimal.MinValue || _maximum == decimal.MaxValue)
                    {
                        RecalcStats();
                    }
                    return _maximum;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Computes one statistic over the objects at the given unsorted indices, skipping deleted
        /// or grouped objects and null values in nullable columns. It takes no transaction or lock
        /// and does no disposed check, so any locking is left to the caller. The result is a string
        /// for String columns, a rounded int for Integer, a double for FloatingPoint, and null for
        /// NoAction and for every other column type.
        /// </summary>
        public object CalcStatForIndices(ImportAction stat, int[] indices)
        {
            if (stat == ImportAction.NoAction)
            {
                return null;
            }
            switch (_type)
            {
                case ColumnType.String:
                    // Strings cannot be summed or averaged, so these stats give null.
                    if (stat == ImportAction.Average || stat == ImportAction.AddUp)
                    {
                        return null;
                    }
                    {
                        // Owner and alternative owner columns compare each object's owner string
                        // instead of its stored string.
                        bool isowner = this.IsOwnerColumn || this.IsAlternativeOwnerColumn;
                        string min = null;
                        double maxgeo = 0;
                        foreach (int k in indices)
                        {
                            if (_layer.IsDeletedOrGrouped_Impl(k))
                            {
                                continue;
                            }
                            if (_nullable && IsNull_Impl(k))
                            {
                                continue;
                            }
                            string std = isowner ? GetOwnerString(k) : GetString(k);
                            // The first counted value seeds the result for every stat except
                            // MaxGeo; MaxGeo starts empty and takes a value only once an object's
                            // geo area beats the current best.
                            if (min == null && stat != ImportAction.MaxGeo)
                            {
                                min = std;
                                continue;
                            }
                            // A stat not handled in this switch leaves the first counted string as
                            // the result.
                            switch (stat)
                            {
                                // Keeps the value of the object with the largest geo area. The
                                // best area starts at 0 and the test is strict, so objects with
                                // area 0 or less are never picked, and the first of equal areas
                                // wins. With no positive area the result stays null.
                                case ImportAction.MaxGeo:
                                    double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                    if (g > maxgeo)
                                    {
                                        maxgeo = g;
                                        min = std;
                                    }
                                    break;
                                // MinMax keeps the greatest string and MinMin the least, compared
                                // by String.CompareTo, which uses the current culture.
                                case ImportAction.MinMax:
                                    if (std.CompareTo(min) > 0)
                                    {
                                        min = std;
                                    }
                                    break;
                                case ImportAction.MinMin:
                                    if (std.CompareTo(min) < 0)
                                    {
                                        min = std;
                                    }
                                    break;
                            }
                        }
                        return min;
                    }

                case ColumnType.Integer:
                    // The value starts as NaN, which means nothing has been seen yet. If no value
                    // counts, the result is null.
                    double value = double.NaN;
                    // vcount counts the values that enter an average; the seed counts as one.
                    double vmaxgeo = 0;
                    int vcount = 0;
                    foreach (int k in indices)
                    {
                        if (_layer.IsDeletedOrGrouped_Impl(k))
                        {
                            continue;
                        }
                        if (_nullable && IsNull_Impl(k))
                        {
                            continue;
                        }
                        int vv = GetInteger(k);
                        // Seeding adds to vcount so that Average divides by all counted values: 2,
                        // 3 and 6 give vcount 3 and 11/3.
                        if (double.IsNaN(value) && stat != ImportAction.MaxGeo)
                        {
                            value = vv;
                            ++vcount;
                            continue;
                        }
                        switch (stat)
                        {
                            case ImportAction.MaxGeo:
                                double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                if (g > vmaxgeo)
                                {
                                    vmaxgeo = g;
                                    value = vv;
                                }
                                break;
                            case ImportAction.MinMax:
                                if (vv > value)
                                {
                                    value = vv;
                                }
                                break;
                            case ImportAction.MinMin:
                                if (vv < value)
                                {
                                    value = vv;
                                }
                                break;
                            case ImportAction.AddUp:
                            case ImportAction.Average:
                                value += vv;
                                ++vcount;
                                break;
                        }
                    }
                    // vcount is zero only when nothing counted, and that returns null instead of
                    // dividing.
                    if (stat == ImportAction.Average)
                    {
                        if (vcount == 0)
                        {
                            return null;
                        }
                        value /= vcount;
                    }
                    // Covers MaxGeo with no positive area and any stat where no value counted.
                    if (double.IsNaN(value))
                    {
                        return null;
                    }
                    // Math.Round uses banker's rounding by default, so an average of 2.5 becomes 2
                    // and 3.5 becomes 4 before the cast to int.
                    return (int)Math.Round(value);

                // Same scheme as Integer but on doubles, with no rounding and no NaN check at the
                // end. When nothing counts, or MaxGeo finds no positive area, the boxed double.NaN
                // is returned rather than null. Average with nothing counted still returns null.
                case ColumnType.FloatingPoint:
                    double fvalue = double.NaN;
                    double fvmaxgeo = 0;
                    int fvcount = 0;
                    foreach (int k in indices)
                    {
                        if (_layer.IsDeletedOrGrouped_Impl(k))
                        {
                            continue;
                        }
                        if (_nullable && IsNull_Impl(k))
                        {
                            continue;
                        }
                        double fvv = GetFloatingPoint(k);
                        if (double.IsNaN(fvalue) && stat != ImportAction.MaxGeo)
                        {
                            fvalue = fvv;
                            ++fvcount;
                            continue;
                        }
                        switch (stat)
                        {
                            case ImportAction.MaxGeo:
                                double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                if (g > fvmaxgeo)
                                {
                                    fvmaxgeo = g;
                                    fvalue = fvv;
                                }
                                break;
                            case ImportAction.MinMax:
                                if (fvv > fvalue)
                                {
                                    fvalue = fvv;
                                }
                                break;
                            case ImportAction.MinMin:
                                if (fvv < fvalue)
                                {
                                    fvalue = fvv;
                                }
                                break;
                            case ImportAction.AddUp:
                            case ImportAction.Average:
                                fvalue += fvv;
                                ++fvcount;
                                break;
                        }
                    }
                    if (stat == ImportAction.Average)
                    {
                        if (fvcount == 0)
                        {
                            return null;
                        }
                        fvalue /= fvcount;
                    }
                    return fvalue;
            }
            // Recording and any other column type have no statistic here.
            return null;
        }

        /// <summary>
        /// Computes the same statistics as CalcStatForIndices, over every physical object selected
        /// in the layer's current user view. It runs inside a read-locked transaction with the
        /// usual rollback and commit handling. The view is cast to UserLayerView, so a view of
        /// another type raises InvalidCastException, which the catch rolls back and rethrows.
        /// </summary>
        public object CalcStatForSelectedObjects(ImportAction stat)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(t);
                // NoAction is checked after the lock is taken, and this early return still passes
                // through the commit in finally.
                if (stat == ImportAction.NoAction)
                {
                    return null;
                }
                UserLayerView u = (UserLayerView)_layer.CurrentUserView;
                switch (_type)
                {
                    case ColumnType.String:
                        if (stat == ImportAction.Average || stat == ImportAction.AddUp)
                        {
                            return null;
                        }
                        bool isowner = this.IsOwnerColumn || this.IsAlternativeOwnerColumn;
                        string min = null;
                        double maxgeo = 0;
                        // Scans slots 0 to PhysicalObjectCount_Impl-1. A slot counts only if it is
                        // not deleted or grouped, is selected, and is not null in a nullable
                        // column.
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++)
                        {
                            if (_layer.IsDeletedOrGrouped_Impl(k))
                            {
                                continue;
                            }
                            // Selection is tested by the same unsorted index k that is used for
                            // the value and geo area reads.
                            if (!u.IsSelected_Unsorted(k))
                            {
                                continue;
                            }
                            if (_nullable && IsNull_Impl(k))
                            {
                                continue;
                            }
                            string std = isowner ? GetOwnerString(k) : GetString(k);
                            if (min == null && stat != ImportAction.MaxGeo)
                            {
                                min = std;
                                continue;
                            }
                            switch (stat)
                            {
                                case ImportAction.MaxGeo:
                                    double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                    if (g > maxgeo)
                                    {
                                        maxgeo = g;
                                        min = std;
                                    }
                                    break;
                                case ImportAction.MinMax:
                                    if (std.CompareTo(min) > 0)
                                    {
                                        min = std;
                                    }
                                    break;
                                case ImportAction.MinMin:
                                    if (std.CompareTo(min) < 0)
                                    {
                                        min = std;
                                    }
                                    break;
                            }
                        }
                        return min;

                    // With no selected non-null object, value stays NaN and null is returned
                    // below.
                    case ColumnType.Integer:
                        double value = double.NaN;
                        double vmaxgeo = 0;
                        int vcount = 0;
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++)
                        {
                            if (_layer.IsDeletedOrGrouped_Impl(k))
                            {
                                continue;
                            }
                            if (!u.IsSelected_Unsorted(k))
                            {
                                continue;
                            }
                            if (_nullable && IsNull_Impl(k))
                            {
                                continue;
                            }
                            int vv = GetInteger(k);
                            if (double.IsNaN(value) && stat != ImportAction.MaxGeo)
                            {
                                value = vv;
                                ++vcount;
                                continue;
                            }
                            switch (stat)
                            {
                                case ImportAction.MaxGeo:
                                    double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                    if (g > vmaxgeo)
                                    {
                                        vmaxgeo = g;
                                        value = vv;
                                    }
                                    break;
                                case ImportAction.MinMax:
                                    if (vv > value)
                                    {
                                        value = vv;
                                    }
                                    break;
                                case ImportAction.MinMin:
                                    if (vv < value)
                                    {
                                        value = vv;
                                    }
                                    break;
                                case ImportAction.AddUp:
                                case ImportAction.Average:
                                    value += vv;
                                    ++vcount;
                                    break;
                            }
                        }
                        if (stat == ImportAction.Average)
                        {
                            if (vcount == 0)
                            {
                                return null;
                            }
                            value /= vcount;
                        }
                        // The result is rounded as in CalcStatForIndices, and is null when nothing
                        // counted.
                        if (double.IsNaN(value))
                        {
                            return null;
                        }
                        return (int)Math.Round(value);

                    // As in CalcStatForIndices, nothing counted yields double.NaN rather than
                    // null, except for Average.
                    case ColumnType.FloatingPoint:
                        double fvalue = double.NaN;
                        double fvmaxgeo = 0;
                        int fvcount = 0;
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++)
                        {
                            if (_layer.IsDeletedOrGrouped_Impl(k))
                            {
                                continue;
                            }
                            if (!u.IsSelected_Unsorted(k))
                            {
                                continue;
                            }
                            if (_nullable && IsNull_Impl(k))
                            {
                                continue;
                            }
                            double fvv = GetFloatingPoint(k);
                            if (double.IsNaN(fvalue) && stat != ImportAction.MaxGeo)
                            {
                                fvalue = fvv;
                                ++fvcount;
                                continue;
                            }
                            switch (stat)
                            {
                                case ImportAction.MaxGeo:
                                    double g = _layer.GetGeoArea_Unsorted_Impl(k);
                                    if (g > fvmaxgeo)
                                    {
                                        fvmaxgeo = g;
                                        fvalue = fvv;
                                    }
                                    break;
                                case ImportAction.MinMax:
                                    if (fvv > fvalue)
                                    {
                                        fvalue = fvv;
                                    }
                                    break;
                                case ImportAction.MinMin:
                                    if (fvv < fvalue)
                                    {
                                        fvalue = fvv;
                                    }
                                    break;
                                case ImportAction.AddUp:
                                case ImportAction.Average:
                                    fvalue += fvv;
                                    ++fvcount;
                                    break;
                            }
                        }
                        if (stat == ImportAction.Average)
                        {
                            if (fvcount == 0)
                            {
                                return null;
                            }
                            fvalue /= fvcount;
                        }
                        return fvalue;
                }
                return null;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Sums the values of the objects given by key and tracks their minimum and maximum,
        /// returning how many had a value. GetUnsortedObjectIndex maps each key to an unsorted
        /// index, and a negative index is skipped, as are null values. Example: keys giving 5, null
        /// and -3, plus one with a negative index, return 2 with sum 2, minimum -3 and maximum 5.
        /// </summary>
        public int CalcPartialStats(int[] objectKeys, out decimal sum, out decimal minimum, out decimal maximum)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(t);
                // String and Recording columns, and layers with no non-null object, give all zeros
                // without looking at the keys.
                if (_type == ColumnType.String || _type == ColumnType.Recording || _layer.LogicalObjectCount_Impl - _nullObjectCount == 0)
                {
                    sum = 0;
                    minimum = 0;
                    maximum = 0;
                    return 0;
                }
                int i = 0;
                sum = 0;
                // The bounds start at the opposite extremes so that the first value sets both.
                minimum = System.Decimal.MaxValue;
                maximum = System.Decimal.MinValue;
                for (int j = 0; j < objectKeys.Length; j++)
                {
                    int k = _layer.GetUnsortedObjectIndex(objectKeys[j]);
                    if (k >= 0)
                    {
                        if (_nullable && IsNull_Impl(k))
                        {
                            continue;
                        }
                        i++;
                        decimal v = GetValueAsDecimal(k);
                        // Decimal addition throws OverflowException beyond the decimal range; the
                        // sum is then clamped to decimal.MaxValue for positive v and
                        // decimal.MinValue otherwise, and later values keep adding to the clamped
                        // sum.
                        try
                        {
                            sum = sum + v;
                        }
                        catch (OverflowException)
                        {
                            if (v > 0)
                            {
                                sum = System.Decimal.MaxValue;
                            }
                            else
                            {
                                sum = System.Decimal.MinValue;
                            }
                        }
                        minimum = Math.Min(minimum, v);
                        maximum = Math.Max(maximum, v);
                    }
                }
                // Without any counted value the bounds would still hold the starting extremes, so
                // both are set to 0 to match the zero sum.
                if (i == 0)  // for proper initialization of overlaps statistic panel
                {
                    minimum = 0;
                    maximum = 0;
                }
                return i;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// The getter takes a read lock only; the setter runs in a transaction named
        /// TA_ChangeDisplayWidth under a write lock.
        /// </summary>
        public int DisplayWidth
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    return _displayWidth;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction("TA_ChangeDisplayWidth");
                try
                {
                    _layer.WriteLock(t);
                    // An unchanged value returns before any event or memento, so nothing is
                    // recorded; the finally still commits.
                    if (_displayWidth == value)
                    {
                        return;
                    }
                    // WidthChanged fires with false before the change and with true after it, and
                    // the memento is taken in between, while the old width is still in place.
                    EventHub.FireEvent(t, this, EventHub.EventType.WidthChanged, false);
                    t.SaveObjectMemento(this);
                    _displayWidth = value;
                    EventHub.FireEvent(t, this, EventHub.EventType.WidthChanged, true);
                    // Each column in ColsAboveForFormats gets the width through its own setter,
                    // which repeats these steps and passes the width on to its own list; a column
                    // already at that width stops there at the equality check.
                    foreach (Column c in ColsAboveForFormats)
                    {
                        c.DisplayWidth = value;
                    }
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Returns the longest formatted value among objects that are not deleted, grouped or null,
        /// or null if there are none; because the length test is strict, the first of equal lengths
        /// wins.
        /// </summary>
        public string GetLongestString()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(t);
                // Starting at -1 lets the first value win even when it is an empty string.
                int maxlngt = -1;
                string s = null;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        continue;
                    }
                    if (_nullable && IsNull_Impl(i))
                    {
                        continue;
                    }
                    string v = GetFormattedValue(i);
                    if (v.Length > maxlngt)
                    {
                        maxlngt = v.Length;
                        s = v;
                    }
                    if (_type == ColumnType.String) // no other formatted type can be longer than explicit length
                    {
                        // Example: a String column of length 20 stops scanning at the first
                        // 20-char value, since no later value can be longer.
                        if (maxlngt == _length)
                        {
                            // will break the loop there
                            break;
                        }
                    }
                }
                return s;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Owner and alternative owner columns have no name of their own: the getter returns the
        /// owner layer's name, or the localized ColumnName_Owner string when there is no owner
        /// layer.
        /// </summary>
        public string Name
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (IsOwnerColumn || IsAlternativeOwnerColumn)
                    {
                        if (_ownerLayer == null)
                        {
                            return Backend.GetString("ColumnName_Owner");
                        }
                        return _ownerLayer.Name;
                    }
                    return _name;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                // For owner columns the setter starts no transaction of its own and hands the
                // value to the owner layer; with no owner layer the value is dropped.
                if (IsOwnerColumn || IsAlternativeOwnerColumn)
                {
                    if (_ownerLayer != null)
                    {
                        // let layer solve the checking and transaction issues
                        _ownerLayer.Name = value;
                    }
                    return;
                }
                Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnName");
                try
                {
                    _layer.WriteLock(t);
                    // String.Equals compares ordinally, so a change of case alone counts as a new
                    // name and fires the events.
                    if (_name.Equals(value))
                    {
                        return;
                    }
                    EventHub.FireEvent(t, this, EventHub.EventType.NameChanged, false);
                    t.SaveObjectMemento(this);
                    _name = value;
                    EventHub.FireEvent(t, this, EventHub.EventType.NameChanged, true);
                    if (!IsOwnerColumn && !IsAlternativeOwnerColumn)
                    {
                        foreach (Column c in ColsAboveForFormats)
                        {
                            c.Name = value;
                        }
                    }
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// String and Recording columns report 0 and ignore writes; an ignored write still passes
        /// through the commit in finally.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return 0;
                    }
                    return _decimals;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction("TA_ChangeDecimalPlaces");
                try
                {
                    _layer.WriteLock(t);
                    if (_type == ColumnType.String || _type == ColumnType.Recording)
                    {
                        return;
                    }
                    // The value is clamped to 0..15 before the equality check: 20 becomes 15 and
                    // -2 becomes 0, so writing 20 to a column already at 15 fires no events.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (value > 15)
                    {
                        value = 15;
                    }
                    if (_decimals == value)
                    {
                        return;
                    }
                    EventHub.FireEvent(t, this, EventHub.EventType.DecimalsChanged, false);
                    t.SaveObjectMemento(this);
                    _decimals = value;
                    EventHub.FireEvent(t, this, EventHub.EventType.DecimalsChanged, true);
                    // Columns in ColsAboveForFormats receive the clamped value.
                    foreach (Column c in ColsAboveForFormats)
                    {
                        c.DecimalPlaces = value;
                    }
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        public string Prefix
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    return _prefix;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnPrefix");
                try
                {
                    _layer.WriteLock(t);
                    // null is stored as the empty string, so null and an empty prefix count as
                    // equal, and setting either over the other fires nothing.
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_prefix))
                    {
                        return;
                    }
                    EventHub.FireEvent(t, this, EventHub.EventType.PrefixChanged, false);
                    t.SaveObjectMemento(this);
                    _prefix = value;
                    EventHub.FireEvent(t, this, EventHub.EventType.PrefixChanged, true);
                    // Propagates through ColsAboveForFormats as DisplayWidth does.
                    foreach (Column c in ColsAboveForFormats)
                    {
                        c.Prefix = value;
                    }
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        public string Suffix
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
                    return _suffix;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnSuffix");
                try
                {
                    _layer.WriteLock(t);
                    // Same null handling as Prefix: null becomes the empty string before the
                    // comparison.
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_suffix))
                    {
                        return;
                    }
                    EventHub.FireEvent(t, this, EventHub.EventType.SuffixChanged, false);
                    t.SaveObjectMemento(this);
                    _suffix = value;
                    EventHub.FireEvent(t, this, EventHub.EventType.SuffixChanged, true);
                    foreach (Column c in ColsAboveForFormats)
                    {
                        c.Suffix = value;
                    }
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Reads and writes _key directly, with no disposed check, transaction, lock, event or
        /// memento, so a change made here is not saved for undo by this property.
        /// </summary>
        public int ColumnID
        {
            get
            {
                return _key;
            }
            set
            {
                this._key = value;
            }
        }
    }
}
