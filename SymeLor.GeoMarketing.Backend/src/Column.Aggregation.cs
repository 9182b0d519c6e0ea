/*
 * Groups member objects under owner objects and keeps the owners' aggregated numbers up to date.
 * It also holds the column's memento helpers for block offsets, write-back and revert. Public
 * entry points open a transaction on the layer, take a lock, do the work, roll back and rethrow on
 * failure, and close the transaction in a finally block. AggregateObjects and AggregateObject find
 * or create an owner by ID text, then move members between owners through an AggregationHelperSet,
 * which is finished last. UpdateAggregation reads member values through _thisColumnBelow, a link
 * that UpdateColumnsBelowAndAbove_Impl must set up beforehand. The UseFormula setter switches the
 * column in and out of formula mode and passes the change on to the columns above.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

using SymeLor.GeoMarketing.Backend.Formulas;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource
    {
        #region Engine

        #region Memento

        /// <summary>
        /// Maps a block code to its stored file offset: 0 gives the values block and 1 gives the
        /// lookup index block. Any other code throws ArgumentException.
        /// </summary>
        public long GetBaseOffset(int blockCode)
        {
            switch(blockCode)
            {
            case 0: return _dataOffset;
            case 1: return _lookupIndexOffset;
            default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Only the keys of the table are read. They are ORed into one flag set, so several
        /// recorded change kinds raise a single Changed event. An empty table fires with a zero
        /// flag set.
        /// </summary>
        public void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
            ColumnChangeTypes total = 0;
            foreach(ColumnChangeTypes changed in changes.Keys)
                total |= changed;
            FireChanged(total, new object[] {null, onlyActiveUser});
        }

        /// <summary>
        /// Position inside the layer's data where the values-block offset is written back. A
        /// negative value makes WriteBack do nothing.
        /// </summary>
        public long WriteBackInternalOffset { get { return _writeBackInternalOffset; } set { _writeBackInternalOffset = value; } }

        // This requires that _writeBackInternalOffset and the rest of the RGX structure header be valid
        private void WriteBack()
        {
            // A negative slot means there is no place to store the offsets, so nothing is written.
            if(_writeBackInternalOffset < 0)
                return;
            // XML-stored layers find both block offsets by XPath under the column's id and update
            // them in one call. In the binary layout only the values offset is written, as an
            // 8-byte long at _writeBackInternalOffset, and just those 8 bytes are saved.
            if(_layer.StoredInXml)
            {
                Dictionary<string, long> offsetsByXPath = new Dictionary<string, long>();
                offsetsByXPath["/layer/column[@id=\"" + _key + "\"]/dataBlock[@type=\"values\"]"] = _dataOffset;
                offsetsByXPath["/layer/column[@id=\"" + _key + "\"]/dataBlock[@type=\"lookupIndex\"]"] = _lookupIndexOffset;
                ((Project)_layer.Project).UpdateXmlOffsets(_layer.DataOffset, _layer.Key, offsetsByXPath);
            }
            else
            {
                ((Project)_layer.Project).WriteLong(_layer.DataOffset, _writeBackInternalOffset, _dataOffset, _layer.Key);
                ((Project)_layer.Project).Save(_layer.DataOffset, _writeBackInternalOffset, 8, _layer.Key);
            }
        }

        /// <summary>
        /// The current owner layer is reverted before the reference is replaced by
        /// _revertedOwnerLayer, because afterwards it would no longer be reachable from here. Each
        /// data block is then reverted through the project only if its offset is non-negative,
        /// meaning the block exists.
        /// </summary>
        internal void Revert()
        {
            if(_ownerLayer != null)
                _ownerLayer.Revert();
            _ownerLayer = _revertedOwnerLayer;
            if(_dataOffset >= 0)
                ((Project)_layer.Project).Revert(_dataOffset, _layer.Key);
            if(_lookupIndexOffset >= 0)
                ((Project)_layer.Project).Revert(_lookupIndexOffset, _layer.Key);
        }

        #endregion

        #endregion

        /// <summary>
        /// Layer whose objects act as owners for this column's values; null until an owner layer
        /// has been created.
        /// </summary>
        public ILayer OwnerLayer { get { return _ownerLayer; } }

        /// <summary>
        /// Creates the owner layer in its own transaction under a write lock. Only owner or
        /// alternative-owner columns may do this; any other column throws InvalidOperationException
        /// with the message key shown.
        /// </summary>
        public void CreateOwnerLayer()
        {
            if(_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layer.StartAndGetTransaction("TA_CreateOwnerLayer");
            try
            {
                _layer.WriteLock(ta);

                // The role check runs after the write lock is taken, so the role is read under the
                // same lock as the creation.
                if (!IsOwnerColumn && !IsAlternativeOwnerColumn)
                    throw new InvalidOperationException("Err_CantAggregateOnNonOwnerColumn");

                _layer.CreateOwnerLayer(this, ta);
            }
            catch
            {
                // Any failure rolls back and rethrows the original exception unchanged. The
                // finally block then closes the transaction in both the success and the failure
                // case.
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Works like CreateOwnerLayer but goes through CreateInsertedOwnerLayer, and it does not
        /// check the owner-column role before doing so. It reuses the same transaction label.
        /// </summary>
        public void InsertOwnerLayer(string name)
        {
            if(_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layer.StartAndGetTransaction("TA_CreateOwnerLayer");
            try
            {
                _layer.WriteLock(ta);

                _layer.CreateInsertedOwnerLayer(this, ta);
                // A null name keeps whatever name the inserted owner layer already received.
                if(name != null)
                    _ownerLayer.Name = name;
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

        /// <see cref="IColumn.AggregateObjects(int[], string)"/>
        public int AggregateObjects(int[] keys, string value) {
            // Event-firing wrapper around the transaction overload. It sends DataChanged before
            // the regrouping and again after it, covering the range of the affected objects.
            if(_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // An empty key array returns -1 at once, without opening a transaction.
            if (keys.Length <= 0)
                return -1;
            Transaction ta = _layer.StartAndGetTransaction("TA_AggregateObjects");
            try
            {
                _layer.WriteLock(ta);

                // Tell Master that the aggregated value has changed for members of keys
                EventHub.ObjectRange range = new EventHub.ObjectRange(int.MaxValue, int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, int.MinValue);
                // The range starts inverted (from MaxValue to MinValue), so the first Extend sets
                // real bounds. Keys with no object (a negative unsorted index) are skipped. For
                // example, keys at unsorted indices 7 and 3 give an unsorted range of 3..7.
                foreach(int key in keys)
                {
                    int ui = _layer.GetUnsortedObjectIndex(key);
                    if(ui >= 0)
                    {
                        int si = _layer.UnsortedIndexToSortedIndex_Impl(ui);
                        range = range.Extend(ui, si, key);
                    }
                }
                // If no key resolved to an object, the range stays inverted (From greater than To)
                // and neither event fires. The false and true flags mark the notice sent before
                // and after the change.
                if(range.FromUnsorted <= range.ToUnsorted)
                    EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, false, range);

                // The overload fires no events itself, so the DataChanged pair around this call is
                // the only notice for the whole batch.
                int returnCode = AggregateObjects(keys, value, ta);

                if(range.FromUnsorted <= range.ToUnsorted)
                    EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, true, range);

                return returnCode;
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

        /// <see cref="Column.AggregateObjects(int[], string)"/>
        /// <remarks>Optimized to not call FireEvent.</remarks>
        public int AggregateObjects(int[] keys, string value, Transaction ta)
        {
            // Assigns every non-negative key to the owner whose ID equals value and returns that
            // owner's key. An empty or null value detaches the objects and returns -1. The caller
            // supplies the transaction and the lock.
            if(!IsOwnerColumn && !IsAlternativeOwnerColumn)
                throw new InvalidOperationException("Err_CantAggregateOnNonOwnerColumn");

            // With no owner layer yet, an empty value has nothing to detach from, so -1 is
            // returned without creating the layer.
            if(_ownerLayer == null)
            {
                if(value == null || value.Equals(""))
                    return -1;
                _layer.CreateOwnerLayer(this, ta);
            }

            AggregationHelperSet helpers = new AggregationHelperSet(_layer.BaseLayer, false);
            AggregationHelper lastHelper = null;
            int lastOwnerKey = -1;
            // The value is cut to this column's Length so that FindValue compares like with like.
            // For example, Length 5 turns "Berlin-Mitte" into "Berli".
            int idLength = Length;
            if(value == null)
                value = "";
            else if(value.Length > idLength)
                value = value.Substring(0, idLength);
            // Negative keys are ignored. Every other key is resolved to its unsorted index and its
            // current owner key.
            for(int i = 0; i < keys.Length; ++i) {
                if(keys[i] >= 0) {
                    int oldOwnerUnsortedIndex = _layer.GetUnsortedObjectIndex(keys[i]);
                    int oldOwnerKey = GetOwnerKey(oldOwnerUnsortedIndex);
                    // The target owner is resolved only once, on the first valid key, and
                    // lastOwnerKey stays fixed after that. If FindValue finds no owner with this
                    // ID, CreateOwner makes one, passing the unsorted index of that first key's
                    // old owner.
                    if(lastOwnerKey < 0 && value != null && !value.Equals("")) {
                        int unsortedIndex = ((Column)_ownerLayer.IDColumn).FindValue(value);
                        if(unsortedIndex < 0)
                            unsortedIndex = _ownerLayer.CreateOwner(value, _ownerLayer.GetUnsortedObjectIndex(oldOwnerKey), ta);
                        lastOwnerKey = _ownerLayer.UnsortedIndexToKey_Impl(unsortedIndex);
                        lastHelper = helpers.GetHelper(_ownerLayer, lastOwnerKey);
                    }
                    // Objects already under the target owner are left untouched. Any other object
                    // is detached from its old owner: its key is set to -1, it is removed from the
                    // old helper, and the removal is counted. It is then attached to the target
                    // owner if one exists. With an empty value lastHelper stays null, so objects
                    // are only detached.
                    if(oldOwnerKey != lastOwnerKey) {
                        if(oldOwnerKey >= 0) {
                            AggregationHelper oldHelper = helpers.GetHelper(_ownerLayer, oldOwnerKey);
                            SetOwnerKey(oldOwnerUnsortedIndex, -1, ta, true);
                            oldHelper.RemoveMember(oldOwnerUnsortedIndex, true);
                            helpers.ObjectsRemoved();
                        }
                        if(lastHelper != null) {
                            SetOwnerKey(oldOwnerUnsortedIndex, lastOwnerKey, ta, true);
                            lastHelper.AddMember(oldOwnerUnsortedIndex);
                        }
                    }
                }
            }
            // Owners left with no members are removed only after all moves are done, and Finish is
            // called last on the helper set.
            helpers.RemoveEmptyOwners();
            helpers.Finish();
            return lastOwnerKey;
        }

        /// <see cref="Column.AggregateObjects(int[], string)"/>
        public int AggregateObject(int sortedIndex, string value, object aggregationStatus) {
            // Single-object form for a caller that holds an AggregationHelperSet, passed in as
            // aggregationStatus, and the current backend transaction. The object is given by its
            // sorted index and turned into an unsorted index here.
            AggregationHelperSet helpers = (AggregationHelperSet)aggregationStatus;
            AggregationHelper lastHelper = null;
            int lastOwnerKey = -1;
            int idLength = Length;
            int oldOwnerUnsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
            Transaction ta = Backend.CurrentTransaction;
            int oldOwnerKey = GetOwnerKey(oldOwnerUnsortedIndex);
            // A null value becomes the empty string. Over-long text is cut to Length, as in
            // AggregateObjects.
            if(value == null || Convert.IsDBNull(value))
                value = "";
            else if(value.Length > idLength)
                value = value.Substring(0, idLength);
            // A non-empty value creates the owner layer if it is missing, then finds or creates
            // the owner with this ID. An empty value with no owner layer returns -1 and creates
            // nothing.
            if(value != null && !value.Equals("")) {
                if(_ownerLayer == null)
                    _layer.CreateOwnerLayer(this, ta);
                int unsortedIndex = ((Column)_ownerLayer.IDColumn).FindValue(value);
                if(unsortedIndex < 0)
                    unsortedIndex = _ownerLayer.CreateOwner(value, _ownerLayer.GetUnsortedObjectIndex(oldOwnerKey), ta);
                lastOwnerKey = _ownerLayer.UnsortedIndexToKey_Impl(unsortedIndex);
                lastHelper = helpers.GetHelper(_ownerLayer, lastOwnerKey);
            } else if(_ownerLayer == null)
                return -1; // Optimization: don't create owner layer unless name would be valid
            // If the object already belongs to the target owner, it returns at once with no
            // owner-key write and no helper change. Example: an object under owner "North" given
            // the value "North" just gets North's key back.
            if(oldOwnerKey == lastOwnerKey)
                return lastOwnerKey;
            // Unlike the batch form, RemoveMember is called here with false.
            if(oldOwnerKey >= 0) {
                AggregationHelper oldHelper = helpers.GetHelper(_ownerLayer, oldOwnerKey);
                SetOwnerKey(oldOwnerUnsortedIndex, -1, ta, true);
                oldHelper.RemoveMember(oldOwnerUnsortedIndex, false);
                helpers.ObjectsRemoved();
            }
            if(lastHelper != null) {
                SetOwnerKey(oldOwnerUnsortedIndex, lastOwnerKey, ta, true);
                lastHelper.AddMember(oldOwnerUnsortedIndex);
            }
            return lastOwnerKey;
        }

        /// <summary>
        /// Looks for the column with this column's key in the owner layer of this layer's main
        /// owner column. It returns null for ID, owner and alternative-owner columns, and whenever
        /// the owner column, the owner layer or a matching column is missing.
        /// </summary>
        internal Column ThisColumnAboveInMainOwnerLayer
        {
            get
            {
                if(IsOwnerColumn || IsIDColumn || IsAlternativeOwnerColumn)
                    return null;
                Column ownerCol = _layer.OwnerColumn as Column;
                if(ownerCol == null)
                    return null;
                Layer l = ownerCol.OwnerLayer as Layer;
                if(l == null)
                    return null;
                // Columns are matched across layers by sharing the same _key.
                Column col = l.GetColumnByID(_key) as Column;
                if(col != null)
                    return col;
                return null;
            }
        }

        /// <summary>
        /// Returns the column above this one in the given layer, or null.
        /// </summary>
        internal Column ThisColumnAboveInLayer(Layer ownerLayer)
        {
            // Same key-based match as ThisColumnAboveInMainOwnerLayer, but in the given layer. It
            // is null for ID and owner-type columns or when the layer has no column with this key.
            if(IsOwnerColumn || IsIDColumn || IsAlternativeOwnerColumn)
                return null;
            Column cinol = ownerLayer.GetColumnByID(_key) as Column;
            if(cinol != null)
                return cinol;
            return null;
        }

        /// <summary>
        /// Cached column with this key in the member layer, kept current by
        /// UpdateColumnsBelowAndAbove_Impl. UpdateAggregation reads member values through it.
        /// </summary>
        internal Column ThisColumnBelow { get { return _thisColumnBelow; } }

        /// <summary>
        /// Events from the old below column are dropped first. An invalid column stops there, with
        /// no events registered again.
        /// </summary>
        internal void UpdateColumnsBelowAndAbove_Impl()
        {
            DeregisterColumnBelowEvents();

            if(_type == ColumnType.Invalid)
                return;

            // Every column above is pointed back at this one, so the above and below links stay in
            // step.
            foreach(Column ci in ThisColumnAbove)
                ci._thisColumnBelow = this;

            // No member layer clears the link. Otherwise the column is looked up again only when
            // the cached one is missing, sits in another layer or has been disposed; if not, the
            // cached reference is kept.
            Layer member = _layer.MemberLayer as Layer;
            if(member == null)
                _thisColumnBelow = null;
            else if(_thisColumnBelow == null || _thisColumnBelow.Layer != member || _thisColumnBelow._disposed)
                _thisColumnBelow = member.GetColumnByID(_key) as Column;

            // Registration comes after the relink, so events are received from the current below
            // column.
            RegisterColumnBelowEvents();
        }

        /// <summary>
        /// Copies the display, formatting, nullability and formula-text settings, but not the
        /// column's type or key. The aggregation mode survives only if it is Id, Owner, AltOwner or
        /// Formula; any other mode becomes NoAggregation, so a source using Sum gives NoAggregation
        /// here.
        /// </summary>
        internal void CloneSettingsFrom(Column c) {
            _name = c._name;
            _decimals = c._decimals;
            _locked = c._locked;
            _visible = c._visible;
            _useSeparator = c._useSeparator;
            _multiline = c._multiline;
            _aggregationMode = c._aggregationMode;
            if(_aggregationMode != ColumnAggregationMode.Id && _aggregationMode != ColumnAggregationMode.Owner && _aggregationMode != ColumnAggregationMode.AltOwner && _aggregationMode != ColumnAggregationMode.Formula)
                _aggregationMode = ColumnAggregationMode.NoAggregation;
            _displayWidth = c._displayWidth;
            _alignment = c._alignment;
            _font = c._font;
            _displayMode = c._displayMode;
            _positiveBarColor = c._positiveBarColor;
            _negativeBarColor = c._negativeBarColor;
            _prefix = c._prefix;
            _suffix = c._suffix;
            _formulaString = c._formulaString;
            _nullable = c._nullable;
        }

        //called internally from UpdateAggregation
        private void CollectAggregationValue(int ownerIndex, int memberIndex, decimal[] values, ColumnAggregationMode aggregationMode)
        {
            // Folds one member's value into values[ownerIndex]; null members add nothing. Sum and
            // Mean both add, and the caller later divides the Mean by its own count. Minimum and
            // Maximum keep the running extreme.
            if(_nullable && IsNull_Impl(memberIndex))
                return;

            // The switch is on this column's own type, which is the member-side column when called
            // through _thisColumnBelow. Types not listed add nothing.
            switch (Type)
            {
                case ColumnType.Integer:
                    switch (aggregationMode)
                    {
                        case ColumnAggregationMode.Sum:
                        case ColumnAggregationMode.Mean:
                            values[ownerIndex] += GetInteger(memberIndex);
                            break;
                        case ColumnAggregationMode.Minimum:
                            values[ownerIndex] = Math.Min(values[ownerIndex], GetInteger(memberIndex));
                            break;
                        case ColumnAggregationMode.Maximum:
                            values[ownerIndex] = Math.Max(values[ownerIndex], GetInteger(memberIndex));
                            break;
                    }
                    break;
                case ColumnType.LongInteger:
                    switch (aggregationMode)
                    {
                        case ColumnAggregationMode.Sum:
                        case ColumnAggregationMode.Mean:
                            values[ownerIndex] += GetLongInteger(memberIndex);
                            break;
                        case ColumnAggregationMode.Minimum:
                            values[ownerIndex] = Math.Min(values[ownerIndex], GetLongInteger(memberIndex));
                            break;
                        case ColumnAggregationMode.Maximum:
                            values[ownerIndex] = Math.Max(values[ownerIndex], GetLongInteger(memberIndex));
                            break;
                    }
                    break;
                case ColumnType.FloatingPoint:
                    switch (aggregationMode)
                    {
                        case ColumnAggregationMode.Sum:
                        case ColumnAggregationMode.Mean:
                            // Floating-point values are converted with Tools.SafeDecimalCast
                            // because the accumulator is decimal.
                            values[ownerIndex] += Tools.SafeDecimalCast(GetFloatingPoint(memberIndex));
                            break;
                        case ColumnAggregationMode.Minimum:
                            values[ownerIndex] = Math.Min(values[ownerIndex], Tools.SafeDecimalCast(GetFloatingPoint(memberIndex)));
                            break;
                        case ColumnAggregationMode.Maximum:
                            values[ownerIndex] = Math.Max(values[ownerIndex], Tools.SafeDecimalCast(GetFloatingPoint(memberIndex)));
                            break;
                    }
                    break;
                case ColumnType.Decimal:
                    switch (aggregationMode) // does not collect anything for this.AggregationMode==ColumnAggregationMode.NoAggregation
                    {
                        case ColumnAggregationMode.Sum:
                        case ColumnAggregationMode.Mean:
                            values[ownerIndex] += GetDecimal(memberIndex);
                            break;
                        case ColumnAggregationMode.Minimum:
                            values[ownerIndex] = Math.Min(values[ownerIndex], GetDecimal(memberIndex));
                            break;
                        case ColumnAggregationMode.Maximum:
                            values[ownerIndex] = Math.Max(values[ownerIndex], GetDecimal(memberIndex));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Recomputes this owner column's aggregated values. memberColumn gives each member's owner
        /// key and _thisColumnBelow gives the member values. A null index array recomputes every
        /// owner, one index takes a fast path, and several indices take a filtered full pass.
        /// </summary>
        internal unsafe void UpdateAggregation(Column memberColumn, int[] unsortedIndices, Transaction ta) {
            if(_aggregationMode == ColumnAggregationMode.NoAggregation)
                return;

            // Fast path: every member object is scanned, but only members whose owner key equals
            // this one owner's key are collected.
            if(unsortedIndices != null && unsortedIndices.Length == 1)
            {
                int ui = unsortedIndices[0];
                int key = _layer.UnsortedIndexToKey_Impl(ui);

                int count = 0;
                decimal[] tmpval = new decimal[1];
                switch(_aggregationMode)
                {
                // All 96 bits set, with the sign bit clear, give decimal.MaxValue; with the sign
                // bit set they give decimal.MinValue. Starting Minimum at the largest value lets
                // the first Math.Min take the member's value, so members 4 and 9 give 4.
                case ColumnAggregationMode.Minimum:    tmpval[0] = new decimal(-1,  -1,  -1, false, 0); break;
                case ColumnAggregationMode.Maximum:    tmpval[0] = new decimal(-1,  -1,  -1, true,  0); break;
                }
                // Deleted or grouped members and null member values are skipped, so count includes
                // only the values actually collected.
                for(int i = 0; i < _thisColumnBelow._layer.PhysicalObjectCount_Impl; ++i)
                {
                    if(memberColumn.Layer.IsDeletedOrGrouped_Impl(i))
                        continue;
                    if(_thisColumnBelow._nullable && _thisColumnBelow.IsNull_Impl(i))
                        continue;
                    if(memberColumn.GetOwnerKey(i) != key)
                        continue;
                    _thisColumnBelow.CollectAggregationValue(0, i, tmpval, _aggregationMode);
                    ++count;
                }
                // Example: members 2, 4 and 9 sum to 15, and 15 / 3 gives a Mean of 5.
                if(_aggregationMode == ColumnAggregationMode.Mean && count > 0)
                    tmpval[0] /= count;

                // Only this one record is saved for undo: the block header size plus RecordSize
                // times ui, with a length of one RecordSize.
                ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader)+(long)RecordSize*ui, RecordSize);                                                

                // --- begin Statistics manager ----
                if(count == 0 && _aggregationMode != ColumnAggregationMode.Sum)
                {
                    // An owner with no collected members, in any mode but Sum, becomes null on a
                    // nullable column and returns without a statistics update. On a non-nullable
                    // column a Mean is set to 0, while Minimum and Maximum keep their starting
                    // extremes, which the integer types then clamp.
                    if(_nullable)
                    {
                        SetNull_Impl(ui, ta);
                        return;
                    }
                    if(_aggregationMode == ColumnAggregationMode.Mean)
                        tmpval[0] = new decimal(0);
                }

                // The old value feeds the statistics update. If the record was null, the memento
                // is saved before the null count drops, so undo restores the count.
                decimal? oldValue = null;
                if(!_nullable || !IsNull_Impl(ui))
                    oldValue = GetValueAsDecimal(ui);
                else
                {
                    ta.SaveObjectMemento(this); // we are about to change the no. of NULLs
                    --_nullObjectCount;
                }
                // --- end Statistics manager ----

                switch(Type)
                {
                case ColumnType.Integer:
                    // The value is rounded, then clamped to the int range before the cast, because
                    // a decimal cast outside that range throws OverflowException. For example,
                    // 3000000000.4 becomes int.MaxValue.
                    if(Math.Round(tmpval[0]) > int.MaxValue) tmpval[0] = int.MaxValue;
                    else if(Math.Round(tmpval[0]) < int.MinValue) tmpval[0] = int.MinValue;
                    SetInteger(ui, (int)Math.Round(tmpval[0]), ta, true);
                    break;
                case ColumnType.LongInteger:
                    if(Math.Round(tmpval[0]) > long.MaxValue) tmpval[0] = long.MaxValue;
                    else if(Math.Round(tmpval[0]) < long.MinValue) tmpval[0] = long.MinValue;
                    SetLongInteger(ui, (long)Math.Round(tmpval[0]), ta);
                    break;
                case ColumnType.FloatingPoint:
                    // Floating-point and decimal results are written without rounding or clamping.
                    SetFloatingPoint(ui, (double)tmpval[0], ta, true);
                    break;
                case ColumnType.Decimal:
                    SetDecimal(ui, tmpval[0], ta);
                    break;
                }

                // --- begin Statistics manager ----
                UpdateStatsOnUpdate(oldValue, tmpval[0], ta);
                // --- end Statistics manager ----
            }
            else
            {
                // Owner keys are gathered and sorted for BinarySearch; indices with a negative key
                // are dropped. The index array is cloned before sorting so the caller's array
                // keeps its order.
                List<int> list = null;
                if(unsortedIndices != null)
                {
                    list = new List<int>();
                    foreach(int ui in unsortedIndices)
                    {
                        int key = _layer.UnsortedIndexToKey_Impl(ui);
                        if(key >= 0)
                            list.Add(key);
                    }
                    list.Sort();
                    unsortedIndices = (int[]) unsortedIndices.Clone();
                    Array.Sort(unsortedIndices);
                }

                // There is one accumulator and one counter per physical owner object, both indexed
                // by the owner's unsorted index.
                decimal[] values = new decimal[_layer.PhysicalObjectCount_Impl];

                switch(_aggregationMode)
                {
                case ColumnAggregationMode.Minimum:
                    for(int j = 0; j < values.Length; ++j)
                        values[j] = new decimal(-1, -1, -1, false, 0);
                    break;
                case ColumnAggregationMode.Maximum:
                    for(int j = 0; j < values.Length; ++j)
                        values[j] = new decimal(-1, -1, -1, true, 0);
                    break;
                }

                int[] counters = new int[_layer.PhysicalObjectCount_Impl];
                // Caches owner key to unsorted index, so each owner's index is looked up once per
                // pass.
                Dictionary<int, int> seen = new Dictionary<int, int>();

                for(int mui = 0; mui < _thisColumnBelow._layer.PhysicalObjectCount_Impl; ++mui)
                {
                    if(memberColumn._layer.IsDeletedOrGrouped_Impl(mui))
                        continue;
                    if(_thisColumnBelow._nullable && _thisColumnBelow.IsNull_Impl(mui))
                        continue;
                    int ownerKey = memberColumn.GetOwnerKey(mui);
                    if(ownerKey < 0)
                        continue;
                    // When a filter is given, members whose owner is not among the requested
                    // owners are skipped.
                    if(list != null && list.BinarySearch(ownerKey) < 0)
                        continue;
                    int oui;
                    if(seen.ContainsKey(ownerKey))
                        oui = seen[ownerKey];
                    else
                    {
                        oui = _layer.GetUnsortedObjectIndex(ownerKey);
                        seen[ownerKey] = oui;
                    }
                    // Members are skipped when their owner key has no valid unsorted index or the
                    // owner is deleted or grouped.
                    if(oui < 0 || oui >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(oui))
                        continue;
                    _thisColumnBelow.CollectAggregationValue(oui, mui, values, _aggregationMode);
                    if(counters != null)
                        ++counters[oui];
                }
                    
                // Owners with a zero count are not divided; the write loops below deal with them.
                if(_aggregationMode == ColumnAggregationMode.Mean)
                    for(int i = 0; i < counters.Length; ++i)
                        if(counters[i] != 0)
                            values[i] /= counters[i];

                // The whole values block after the header is saved for undo before the writes. A
                // null transaction skips this step.
                if(ta != null)
                    ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)RecordSize * (long)_layer.PhysicalObjectCount_Impl);
                
                // Each type writes only the requested indices, or every index when no array was
                // given. Afterwards RecalcStats rebuilds the statistics as a whole, instead of per
                // value as in the fast path.
                switch(Type)
                {
                case ColumnType.Integer:
                    for(int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if(unsortedIndices == null || Array.BinarySearch(unsortedIndices, i) >= 0)
                        {
                            // Same empty-owner rule as the fast path: null on nullable columns, 0
                            // for a non-nullable Mean.
                            if(counters[i] == 0 && _aggregationMode != ColumnAggregationMode.Sum)
                            {
                                if(_nullable)
                                {
                                    SetNull_Impl(i, ta);
                                    continue;
                                }
                                if(_aggregationMode == ColumnAggregationMode.Mean)
                                    values[i] = 0;
                            }
                            // Clamped to the int range before the cast, as in the fast path.
                            decimal rounded = Math.Round(values[i]);
                            if(rounded > int.MaxValue) SetInteger(i, int.MaxValue, ta, true);
                            else if(rounded < int.MinValue) SetInteger(i, int.MinValue, ta, true);
                            else SetInteger(i, (int)Math.Round(values[i]), ta, true);
                        }
                    }
                    break;
                case ColumnType.LongInteger:
                    for(int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if(unsortedIndices == null || Array.BinarySearch(unsortedIndices, i) >= 0)
                        {
                            if(counters[i] == 0 && _aggregationMode != ColumnAggregationMode.Sum)
                            {
                                if(_nullable)
                                {
                                    SetNull_Impl(i, ta);
                                    continue;
                                }
                                if(_aggregationMode == ColumnAggregationMode.Mean)
                                    values[i] = 0;
                            }
                            // Same rounding and clamping, here to the long range.
                            decimal rounded = Math.Round(values[i]);
                            if(rounded > long.MaxValue) SetLongInteger(i, long.MaxValue, ta);
                            else if(rounded < long.MinValue) SetLongInteger(i, long.MinValue, ta);
                            else SetLongInteger(i, (long)Math.Round(values[i]), ta);
                        }
                    }
                    break;
                case ColumnType.FloatingPoint:
                    for(int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if(unsortedIndices == null || Array.BinarySearch(unsortedIndices, i) >= 0)
                        {
                            if(counters[i] == 0 && _aggregationMode != ColumnAggregationMode.Sum)
                            {
                                if(_nullable)
                                {
                                    SetNull_Impl(i, ta);
                                    continue;
                                }
                                if(_aggregationMode == ColumnAggregationMode.Mean)
                                    values[i] = 0;
                            }
                            // No clamping is applied; the decimal is converted straight to double.
                            SetFloatingPoint(i, (double)values[i], ta, true);
                        }
                    }
                    break;
                case ColumnType.Decimal:
                    for(int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if(unsortedIndices == null || Array.BinarySearch(unsortedIndices, i) >= 0)
                        {
                            if(counters[i] == 0 && _aggregationMode != ColumnAggregationMode.Sum)
                            {
                                if(_nullable)
                                {
                                    SetNull_Impl(i, ta);
                                    continue;
                                }
                                if(_aggregationMode == ColumnAggregationMode.Mean)
                                    values[i] = 0;
                            }
                            // Decimal results are stored unchanged.
                            SetDecimal(i, values[i], ta);
                        }
                    }
                    break;
                }

                // --- begin Statistics manager ---
                RecalcStats();
                // --- end Statistics manager ---
            }

        }

        /// <summary>
        /// true iff this uses a formula as its aggregation mode.
        /// </summary>
        public bool UseFormula {
            // Reads the mode under a read lock inside an unnamed transaction.
            get {
                if(_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                _layer.StartAndGetTransaction(null);
                try {
                    _layer.ReadLock();
                    return _aggregationMode == ColumnAggregationMode.Formula;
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
            // Turning this on is refused for Id, Owner and AltOwner modes. Turning it off has an
            // effect only when the column is currently in Formula mode. In both cases the change
            // is then passed on to the columns above.
            set {
                if(_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _layer.StartAndGetTransaction("TA_ChangeFormula");
                try
                {
                    _layer.WriteLock();

                    if(value)
                    {
                        // Returning here skips the passing-on to the columns above. The finally
                        // block still closes the transaction.
                        if(_aggregationMode == ColumnAggregationMode.Formula)
                            return;
                        if(_aggregationMode == ColumnAggregationMode.Id)
                            throw new InvalidOperationException("Err_NoFormulasOnIDColumn");
                        if(_aggregationMode == ColumnAggregationMode.Owner || _aggregationMode == ColumnAggregationMode.AltOwner)
                            throw new InvalidOperationException("Err_NoFormulasOnOwnerColumn");

                        EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, false);
                        // The memento is saved before the mode changes, so undo brings back the
                        // previous mode. A linked-in column is unlinked before it becomes a
                        // formula.
                        ta.SaveObjectMemento(this);
                        if(IsLinkedIn)
                            Unlink();
                        _aggregationMode = ColumnAggregationMode.Formula;
                        CreateFormula(true);
                        // The update handler is registered only when CreateFormula produced a
                        // formula.
                        if(_formula != null)
                            EventHub.Register(FormulaUpdateHandler, _formula);
                        ta.UpdateCookie.MarkForUpdate(this, -1);
                        EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, true);
                    }
                    else if(_aggregationMode == ColumnAggregationMode.Formula)
                    {
                        // Pending updates for this column are resolved while the formula still
                        // exists, before it is disposed and its referenced columns are cleared.
                        ta.UpdateCookie.Resolve(this, ta);
                        EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, false);
                        ta.SaveObjectMemento(this);
                        _aggregationMode = ColumnAggregationMode.NoAggregation;
                        if(_formula != null)
                        {
                            _formula.Dispose();
                            EventHub.Deregister(FormulaUpdateHandler, _formula);
                        }
                        _formula = null;
                        _referencedColumns.Clear();
                        EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, true);
                    }
                    // Columns above fall back to Sum when formulas are switched off. When they are
                    // switched on, a column above takes up a formula only if its own formula text
                    // tests without error, that is, TestFormula returns null. Exceptions from this
                    // loop are swallowed, so this column's change still commits.
                    try
                    {
                        foreach(Column memcol in ThisColumnAbove)
                        {
                            if(!value)
                                memcol.AggregationMode = ColumnAggregationMode.Sum;
                            else if(memcol.TestFormula(memcol._formulaString) == null)
                                memcol.UseFormula = true;
                        }
                    }
                    catch {}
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
        /// Returns the stored formula text under a read lock, whatever the current aggregation
        /// mode.
        /// </summary>
        internal string RawFormulaString {
            get {
                if(_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                _layer.StartAndGetTransaction(null);
                try {
                    _layer.ReadLock();
                    return _formulaString;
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
    }
}
