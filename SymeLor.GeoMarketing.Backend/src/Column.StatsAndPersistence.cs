/*
 * Keeps a column's table formatting, numeric statistics, stored form and undo state in step with
 * edits made through transactions. Format setters take a write lock, skip equal values, save a
 * memento, bracket the change with pre and post events and pass the value on to
 * ColsAboveForFormats. Insert, delete and update hooks adjust minimum, maximum and sum step by
 * step. When an edit removes the current extreme, they store a marker and register
 * RecalcStatsOnCommit, which rescans every live row through RecalcStats when the transaction
 * commits. Persistence writes a binary description or an XML element after flushing data blocks,
 * and AllocationHint grows and pre-fills those blocks. Event handlers turn change ranges into
 * MarkForUpdate calls on the transaction's update cookie, or into MarkDirty for pending updates.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	#region Metadata/Column

	public partial class Column
	{
        #region Format for table view

        // Set font for this column.
        public FontDescription TableFont
        {
            // The font is read under a read lock inside a transaction started with no description.
            // The finally block ends that transaction on every path, including the return from
            // inside the try.
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction(null);
                try
                {
                        _layer.ReadLock(ta);
                        return _font;
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
            // The setter's transaction is named "TA_ChangeColumnFontOrColor", the same name used
            // by the two bar color setters, so font and color edits share one kind of undoable
            // step.
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction("TA_ChangeColumnFontOrColor");
                try
                {
                    
                        // The write lock is taken before comparing, so the check and the
                        // assignment see the same state. An equal font returns with no events and
                        // no memento, and the finally block still ends the transaction.
                        _layer.WriteLock(ta);
                        if (_font.Equals(value))
                            return;
                        // The pre-event fires first, then SaveObjectMemento records the old font,
                        // then the field changes and the post-event fires. Listeners on the
                        // pre-event therefore still see the old value, and undo restores it.
                        EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
                        ta.SaveObjectMemento(this);
                        _font = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
                        // Each column above gets the value through its own setter, so the change
                        // cascades up through that column's own ColsAboveForFormats. A column that
                        // already holds the font returns early and stops the cascade there.
                        foreach (Column col in this.ColsAboveForFormats)
                            col.TableFont = value;
                    
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
        }

        // Set the positive bar color for this column.
        public Color PositiveBarColor
        {
            // The color is read under a read lock in a transaction with no description, like the
            // font getter. The finally block ends the transaction after the return value is taken.
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction(null);
                try
                {
                        _layer.ReadLock(ta);
                        return _positiveBarColor;
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction("TA_ChangeColumnFontOrColor");
                try
                {
                        _layer.WriteLock(ta);
                        // The == operator of System.Drawing.Color also compares whether a color is
                        // a named one. A named color and a color built from the same ARGB value
                        // therefore count as different, and they still fire the events and the
                        // cascade.
                        if (value == _positiveBarColor)
                            return;
                        EventHub.FireEvent(ta, this, EventHub.EventType.PositiveBarColorChanged, false);
                        ta.SaveObjectMemento(this);
                        _positiveBarColor = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.PositiveBarColorChanged, true);
                        // The cascade works as for TableFont: each column above runs this same
                        // setter with the value and stops where the color already matches.
                        foreach (Column col in this.ColsAboveForFormats)
                            col.PositiveBarColor = value;
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
        }

        // Set the negative bar color for this column.
        public Color NegativeBarColor
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction(null);
                try
                {
                        _layer.ReadLock(ta);
                        return _negativeBarColor;
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _layer.StartAndGetTransaction("TA_ChangeColumnFontOrColor");
                try
                {
                        _layer.WriteLock(ta);
                        // Equality follows the same Color comparison as the positive bar color, so
                        // an equal value leaves no memento and fires no events.
                        if (value == _negativeBarColor)
                            return;
                        EventHub.FireEvent(ta, this, EventHub.EventType.NegativeBarColorChanged, false);
                        ta.SaveObjectMemento(this);
                        _negativeBarColor = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.NegativeBarColorChanged, true);
                        // Columns above receive the value through their own NegativeBarColor
                        // setter, each in its own transaction call.
                        foreach (Column col in this.ColsAboveForFormats)
                            col.NegativeBarColor = value;
                }
                catch { _layer.RollbackTransaction(); throw; }
                finally { _layer.CommitTransaction(); }
            }
        }

        #endregion

        //
        // If a new row is inserted to the column, adjust the minimum and maximum values, since 0 is the new value.
        public void UpdateStatsOnInsert(Transaction ta)
        {
            // Statistics only valid for numeric values.
            if (_type == ColumnType.String || _type == ColumnType.DateTime)
                return;
            // don't change the minimum or maximum value if NULL is inserted
            if (_nullable)
                return;
            // Only non-nullable numeric columns get here, and their new row holds 0, so the range
            // is widened to include 0. Example: minimum -7 and maximum -2 become -7..0, while
            // minimum 5 and maximum 12 become 0..12. The sum needs no change because the added
            // value is 0.
            if (_maximum < 0)
            {
                // Here the memento is saved before the pre-event, the reverse of the order the
                // setters and the delete path use.
                ta.SaveObjectMemento(this);
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, false);
                _maximum = 0;
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, true);
            }
            // Usually only one branch applies, since a minimum above 0 implies a maximum above 0.
            // After RecalcStats on a column with no non-null rows, the range is inverted (minimum
            // Decimal.MaxValue, maximum Decimal.MinValue), so both branches run and the range
            // becomes 0..0.
            if (_minimum > 0)
            {
                ta.SaveObjectMemento(this);
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, false);
                _minimum = 0;
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, true);
            }
        }

        //
        // If a row is deleted from the column, adjust the minimum, maximum and sum values.
        public void UpdateStatsOnDelete(decimal deletedValue, Transaction ta)
        {
            // Statistics only valid for numeric values.
            if (this.Type == ColumnType.String || this.Type == ColumnType.DateTime)
                return;
            // Deleting the row that holds the current minimum or maximum cannot be corrected
            // locally, so the minimum is set to the MinValue marker, the maximum to the MaxValue
            // marker, and a full recalculation is queued for commit.
            if (_minimum == deletedValue)
            {
                // The deleted value was the minimum, and the next smallest value is not known
                // without a scan. Example: deleting one 2 from 2, 2, 9 leaves minimum 2, but
                // deleting 2 from 2, 5, 9 leaves 5. The marker defers that decision to
                // RecalcStatsOnCommit.
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, false);
                ta.SaveObjectMemento(this);
                _minimum = Decimal.MinValue;
                EventHub.Register(RecalcStatsOnCommit, EventHub.EventType.TransactionCommit);
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, true);
            }
            // Both branches run when minimum and maximum both equal the deleted value, for example
            // in a column whose live values are all 4. Both bounds then carry markers, and one
            // rescan at commit corrects both.
            if (_maximum == deletedValue)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, false);
                ta.SaveObjectMemento(this);
                _maximum = Decimal.MaxValue;
                EventHub.Register(RecalcStatsOnCommit, EventHub.EventType.TransactionCommit);
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, true);
            }
            // update the sum
            if (deletedValue != 0)
            {
                // Deleting 0 leaves the sum unchanged, so no events or memento are produced for
                // it.
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, false);
                ta.SaveObjectMemento(this);
                try
                {
                    // Decimal subtraction throws OverflowException outside the decimal range. The
                    // catch clamps to the end the sum was moving toward: removing a positive value
                    // moves the sum down, so it saturates at Decimal.MinValue.
                    _columnSum -= deletedValue;
                }
                catch (OverflowException)
                {
                    // Saturate
                    if (deletedValue > 0)
                        _columnSum = Decimal.MinValue;
                    else
                        _columnSum = Decimal.MaxValue;
                }
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, true);
            }
        }

        //
        // If a new data value is written in the column,
        // adjust the minimum, maximum and sum values.
        public void UpdateStatsOnUpdate(decimal? oldValue, decimal? newValue, Transaction ta)
        {
            // Statistics only valid for numeric values.
            if (this.Type == ColumnType.String || this.Type == ColumnType.DateTime)
                return;
            // no change if both values are NULL
            if (oldValue == null && newValue == null)
                return;
            // no change if both values are not NULL and have the same value
            // (nobody changes the NULL state of objects and deleting is handled by UpdateStatsOnDelete)
            if (oldValue != null && newValue != null && oldValue == newValue)
                return;

            // Unlike the insert and delete hooks, this method accepts a null transaction. Every
            // memento call is guarded, while the events are fired with the null transaction as
            // given.
            if (ta != null)
                ta.SaveObjectMemento(this);

            // A new value below the minimum lowers it directly. Only when it does not, and the old
            // value was the minimum, must the bound be recomputed. Example with minimum 3:
            // updating 3 to 2 sets minimum 2, and updating 5 to 1 sets 1. Updating 3 to 7 sets the
            // marker, because another row may still hold 3 or a value between 3 and 7.
            if (newValue != null && newValue.Value < _minimum)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, false);
                if (ta != null)
                    ta.SaveObjectMemento(this);
                _minimum = newValue.Value;
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, true);
            }
            else if (oldValue != null && oldValue.Value == _minimum)
            {
                // A minimum drop has to trigger recalculation at commit time, because the minimum is
                // not necessarily in the object referenced by the old value.
                // Never fires events on data update, must fire the events ourself.
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, false);
                if (ta != null)
                    ta.SaveObjectMemento(this);
                // Decimal.MinValue in the minimum is the marker RecalcStatsOnCommit checks for
                // before rescanning.
                _minimum = Decimal.MinValue;
                EventHub.Register(RecalcStatsOnCommit, EventHub.EventType.TransactionCommit);
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, true);
            }

            // The maximum follows the same logic. With maximum 10, updating 4 to 12 sets 12, while
            // updating 10 to 6 sets the Decimal.MaxValue marker and registers the rescan at
            // commit.
            if (newValue != null && newValue.Value > _maximum)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, false);
                if (ta != null)
                    ta.SaveObjectMemento(this);
                _maximum = newValue.Value;
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, true);
            }
            else if (oldValue != null && oldValue.Value == _maximum)
            {
                // A maximum drop has to trigger recalculation at commit time, because the maximum is
                // not necessarily in the object referenced by the old value.
                // Never fires events on data update, must fire the events ourself.
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, false);
                if (ta != null)
                    ta.SaveObjectMemento(this);
                _maximum = Decimal.MaxValue;
                EventHub.Register(RecalcStatsOnCommit, EventHub.EventType.TransactionCommit);
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, true);
            }

            // NULL counts as 0 in the sum. Example with sum 20: updating NULL to 4 gives 24,
            // updating 4 to NULL gives 16, and updating 4 to 9 gives 25.
            decimal oldValueAsSum = (oldValue != null) ? oldValue.Value : 0;
            decimal newValueAsSum = (newValue != null) ? newValue.Value : 0;
            if (oldValueAsSum != newValueAsSum)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, false);
                if (ta != null)
                    ta.SaveObjectMemento(this);
                try
                {
                    // The difference is computed inside the try, so an overflow in either the
                    // subtraction or the addition is caught. The sign of the change decides which
                    // end the sum saturates at.
                    _columnSum += newValueAsSum - oldValueAsSum;
                }
                catch (OverflowException)
                {
                    // Saturate
                    if (newValueAsSum > oldValueAsSum)
                        _columnSum = Decimal.MaxValue;
                    else
                        _columnSum = Decimal.MinValue;
                }
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, true);
            }
        }

        /// <summary>
        /// This handler is registered on TransactionCommit by the delete and update hooks whenever
        /// a bound loses the row that held it.
        /// </summary>
        private void RecalcStatsOnCommit(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (type != EventHub.EventType.TransactionCommit)
                return;
            // Only the pre-commit call does the work, so the rescan and its events happen while
            // the committing transaction is still open.
            if (postEvent)
                return;
            // Deregistering first makes each registration run at most once, and a later edit that
            // removes an extreme registers it again. Because this happens before the
            // null-transaction check, a commit without a transaction still removes the handler.
            EventHub.Deregister(RecalcStatsOnCommit, EventHub.EventType.TransactionCommit);
            if (ta == null)
                return;
            // When the column is marked dirty, the transaction's update cookie resolves it first,
            // so pending value updates are in place before RecalcStats reads the rows.
            if (_isDirty)
                ta.UpdateCookie.Resolve(this, ta);
            // Decimal.MinValue in the minimum or Decimal.MaxValue in the maximum is the marker set
            // when a delete or update removed the current extreme, meaning the bound must be
            // recomputed from all rows. A maximum of Decimal.MinValue is the empty column's
            // inverted range, which is recomputed as well.
            if (_minimum == Decimal.MinValue || _maximum == Decimal.MinValue || _maximum == Decimal.MaxValue)
                RecalcStats();
        }
        
        /// <summary>
        /// Recompute the mimimum, maximum and sum values of this column.
        /// Only valid for numeric (non-string) columns.
        /// </summary>
        public void RecalcStats()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Only a current transaction with a description gets a write lock and a memento, so a
            // rescan inside a described transaction can be undone. A rescan under a transaction
            // with no description, like the ones the getters here start, or under no transaction
            // at all, only recomputes and fires events.
            Transaction ta = Backend.CurrentTransaction;
            bool doWrite = ta != null && ta.Description != null;
            if (doWrite)
            {
                _layer.WriteLock(ta);
                ta.SaveObjectMemento(this);
            }
            // The start values are inverted so the first value replaces both. If every live row is
            // NULL or there are no live rows, they stay at minimum Decimal.MaxValue and maximum
            // Decimal.MinValue, the inverted range that RecalcStatsOnCommit and
            // UpdateStatsOnInsert recognize.
            decimal min = Decimal.MaxValue;
            decimal max = Decimal.MinValue;
            decimal sum = 0;
            int nullObjCount = 0;
            // The loop walks every physical slot and skips deleted or grouped ones, so the result
            // covers exactly the live rows.
            for (int idx = 0; idx < _layer.PhysicalObjectCount_Impl; idx++)
            {
                if (!_layer.IsDeletedOrGrouped_Impl(idx))
                {
                    // The null flag is consulted only for nullable columns. NULL rows are counted
                    // and kept out of minimum, maximum and sum.
                    if (_nullable && this.IsNull_Impl(idx))
                    {
                        nullObjCount++;
                    }
                    else
                    {
                        decimal value = this.GetValueAsDecimal(idx);
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                        try
                        {
                            // An overflow clamps the running sum according to the sign of the
                            // value being added. Later values keep adding from the clamped value,
                            // so a sum held at Decimal.MaxValue drops again when a negative value
                            // follows.
                            sum += value;
                        }
                        catch (OverflowException)
                        {
                            // Saturate
                            if (value > 0)
                                sum = Decimal.MaxValue;
                            else
                                sum = Decimal.MinValue;
                        }
                    }
                }
            }
            // recalc sum
            if (_columnSum != sum)
            {
                // Each statistic fires its pre and post events only when the rescan changed it.
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, false);
                _columnSum = sum;
                EventHub.FireEvent(ta, this, EventHub.EventType.ColumnSumChanged, true);
            }
            // recalc minimum and maximum
            if (_minimum != min || _maximum != max)
            {
                // Minimum and maximum are announced as a pair, so both events fire even when only
                // one bound moved.
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, false);
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, false);
                _minimum = min;
                _maximum = max;
                EventHub.FireEvent(ta, this, EventHub.EventType.MinimumChanged, true);
                EventHub.FireEvent(ta, this, EventHub.EventType.MaximumChanged, true);
            }
            // recalc NULL object count
            if (nullObjCount != _nullObjectCount)
            {
                // The change in the NULL count is announced with the NonNullObjectCountChanged
                // event type.
                EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);
                _nullObjectCount = nullObjCount;
                EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
            }
        }

        #region Data streams

        /// <summary>
        /// Takes a read or write lock on the layer, with no transaction argument, before opening a
        /// CacheBlockStream over the block at _dataOffset. The lock is not released in this method.
        /// </summary>
        public Stream GetDataStream(bool readOnly)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (readOnly)
                _layer.ReadLock();
            else
                _layer.WriteLock();
            return new CacheBlockStream((Project)_layer.Project, _dataOffset, _layer.Key, readOnly, null);
        }

        #endregion

        #region Persistence, serialization/deserialization

		// Calculate the space in byte required to write to the static data section of the data file.
		public unsafe int SpaceNeeded()
		{
			// The extra 4 bytes match the int length that SaveTo writes before the formula bytes.
			// The rest is the description struct plus the UTF-8 byte counts of formula, prefix and
			// suffix, where a null string adds 0. Example: prefix "€", suffix "%" and no formula
			// add 3 + 1 bytes.
			int size = 4 + sizeof(RGX_ColumnDescription);

			if (_formulaString != null)
				size += Encoding.UTF8.GetByteCount(_formulaString);
			if (_prefix != null)
				size += Encoding.UTF8.GetByteCount(_prefix);
			if (_suffix != null)
				size += Encoding.UTF8.GetByteCount(_suffix);
			
			return size;
		}

		// Write data to the data file, to the reversation position reserved for the column metadata.
		public void SaveTo(BinaryWriter saveWriter, bool saveDataBlock)
		{
			// Must only be called when the column is on stream.
			if (saveDataBlock)
				_revertedOwnerLayer = _ownerLayer;

		    // The description struct is written first, then the prefix, the suffix and the formula
		    // in that order.
		    RGX_ColumnDescription desc = this.CreateDescription();
		    desc.WriteTo(saveWriter);

		    // Prefix and suffix are written as raw UTF-8 bytes, and no length is written for them
		    // here.
		    byte[] prefix = Encoding.UTF8.GetBytes(_prefix);
		    saveWriter.Write(prefix);

		    byte[] suffix = Encoding.UTF8.GetBytes(_suffix);
		    saveWriter.Write(suffix);

		    // A null formula is written as length 0 with no bytes, so the int length always
		    // precedes the formula text.
		    byte[] stringBuf = Encoding.UTF8.GetBytes(_formulaString ?? "");
		    saveWriter.Write(stringBuf.Length);
		    saveWriter.Write(stringBuf);

            // A negative _dataOffset means no data block exists (AllocationHint allocates one when
            // the offset is below 0), so there is nothing to flush.
            if (saveDataBlock && _dataOffset >= 0)
            {
                Project project = (Project)_layer.Project;
                project.Save(_dataOffset, _layer.Key);
            }
        }

		// Write the column to XML.
        public XmlElement CreateXml(XmlDocument doc, bool saveBlocks)
		{
			// Write back the blocks before writing the XML, since when writing the blocks new offsets may be allocated.
			if (saveBlocks)
			{
				// Internal write counters enable the column to patch its own offsets in the XML element.
				_writeBackInternalOffset = 1;
				// As in SaveTo, a write that saves blocks records the current owner layer in
				// _revertedOwnerLayer.
				_revertedOwnerLayer = _ownerLayer;
				if (_dataOffset >= 0)
				{
					Project project = (Project)_layer.Project;
					project.Save(_dataOffset, _layer.Key);
				}
				// The lookup index block is flushed only for indexed columns that have one
				// allocated.
				if (_indexed && _lookupIndexOffset >= 0)
				{
					Project project = (Project)_layer.Project;
					project.Save(_lookupIndexOffset, _layer.Key);
				}
			}

			XmlElement xmlElement = doc.CreateElement("column");

			// The id attribute carries the column key, the same key that AllocationHint puts into
			// the XPath it queues for patching the values block offset.
			xmlElement.SetAttribute("id", XmlTools.Format(_key));
			xmlElement.SetAttribute("type", _type.ToString());

			xmlElement.SetAttribute("name", this.Name);

			// String columns store length and multiline, and all other types store number
			// formatting plus sum, minimum and maximum. The sum comes from the ColumnSum property,
			// while minimum and maximum come straight from the fields, markers and inverted ranges
			// included.
			if (_type == ColumnType.String)
			{
				xmlElement.SetAttribute("length", XmlTools.Format(_length));
				xmlElement.SetAttribute("multiline", XmlTools.Format(_multiline));
			}
			else
			{
				xmlElement.SetAttribute("decimals", XmlTools.Format(_decimals));
				xmlElement.SetAttribute("separator", XmlTools.Format(_useSeparator));
				xmlElement.SetAttribute("sum", XmlTools.Format(this.ColumnSum));
				xmlElement.SetAttribute("minimum", XmlTools.Format(_minimum));
				xmlElement.SetAttribute("maximum", XmlTools.Format(_maximum));
			}

			xmlElement.SetAttribute("locked", XmlTools.Format(_locked));
			xmlElement.SetAttribute("visible", XmlTools.Format(_visible));
			xmlElement.SetAttribute("aggregation", _aggregationMode.ToString());
			// A null or empty formula writes no formula attribute.
			if (_formulaString != null && !_formulaString.Equals(""))
				xmlElement.SetAttribute("formula", _formulaString);
			// hasOwnerLayer is written only for owner-index and member-count columns, the same two
			// modes that get 4-byte owner-key records in RecordSize.
			if (_aggregationMode == ColumnAggregationMode.OwnerIndex || _aggregationMode == ColumnAggregationMode.MemberCount)
				xmlElement.SetAttribute("hasOwnerLayer", XmlTools.Format(_ownerLayer != null));
			xmlElement.SetAttribute("width", XmlTools.Format(_displayWidth));
			xmlElement.SetAttribute("alignment", _alignment.ToString());
			xmlElement.SetAttribute("displayMode", _displayMode.ToString());
			xmlElement.SetAttribute("barColorPos", XmlTools.ConvertColor(_positiveBarColor));
			xmlElement.SetAttribute("barColorNeg", XmlTools.ConvertColor(_negativeBarColor));
			xmlElement.SetAttribute("prefix", _prefix);
			xmlElement.SetAttribute("suffix", _suffix);
			xmlElement.SetAttribute("nullable", XmlTools.Format(_nullable));
            if (_nullable) // only stored in XML for backwards compatibility 
    			xmlElement.SetAttribute("nullObjectCount", XmlTools.Format(_nullObjectCount));

            xmlElement.SetAttribute("statsFixed", XmlTools.Format(_statsFixed));
            xmlElement.SetAttribute("indexed", XmlTools.Format(_indexed));
			if (_linkRelationKey != null)
			{
				// The relation has been set at least once since the column was created. Even if the relation key is
				// set back to null, store what has been set here so the key attribute is not removed.
				xmlElement.SetAttribute("linkRelation", _linkRelationKey);
				if (_linkSourceColumnId >= 0)
					xmlElement.SetAttribute("linkColumn", _linkSourceColumnId.ToString());
				if (_linkFilterFormulaString != null)
					xmlElement.SetAttribute("linkFilterFormula", _linkFilterFormulaString);
			}

			// The values block element is written with the current offset, which is negative when
			// no block has been allocated.
			xmlElement.AppendChild(XmlTools.CreateDataBlockElement(doc, "values", _dataOffset));
			// We need to save the int type column lookup index and save it to the XML (patch the lookupIndex offset), otherwise queries will crash on joins etc.
			if ((!saveBlocks) && (!_indexed))
			{
				// Offset -1 is written only when blocks are not being saved and the column is not
				// indexed. With saveBlocks set, the real _lookupIndexOffset is written even for an
				// unindexed column, and an indexed column always gets its real offset.
				xmlElement.AppendChild(XmlTools.CreateDataBlockElement(doc, "lookupIndex", -1));
			}
			else
			{
				xmlElement.AppendChild(XmlTools.CreateDataBlockElement(doc, "lookupIndex", _lookupIndexOffset));
			}
			xmlElement.AppendChild(XmlTools.CreateFontElement(doc, "font", _font));

			return xmlElement;
		}
		#endregion

        #region Memory management

        /// <summary>
        /// Gives the number of bytes per row in the data block, which AllocationHint multiplies by
        /// the row count.
        /// </summary>
        private int RecordSize
        {
            get 
            {
                // Owner and alternative owner columns store a 32-bit owner key per row whatever
                // the column type.
                if (_aggregationMode == ColumnAggregationMode.OwnerIndex || _aggregationMode == ColumnAggregationMode.MemberCount)
                	return sizeof(uint);
                
                // Example sizes: Decimal uses 16 bytes, the size of System.Decimal. A String
                // column of length 10 uses 2 * 11 = 22 bytes, two bytes per character plus one
                // extra character slot.
                switch (_type)
                {
                case ColumnType.FloatingPoint:
                	return 8;
                case ColumnType.Decimal:
                	return 16;
                case ColumnType.DateTime:
                	return 8;
                case ColumnType.Integer:
                	return sizeof(uint);
                case ColumnType.LongInteger:
                	return 8;
                case ColumnType.String:
                	return 2 * (_length + 1);
                default:
                	// Any other type falls back to the Length property.
                	return Length;
                }
            }
        }

        //
        // AllocationHint(): Inform the column that memory for a new static buffer of size objectsPerBlock * recordSize will be needed.
        //
        // Currently this hint is used to reserve space for text columns and link index data.
        //
        // Synchronized: access controlled through LayerInfo.
        internal void AllocationHint(int objectCount, System.Collections.Generic.Dictionary<string, long> updates)
        {
            // Uses the column's own RecordSize, while the other overload lets a caller pass a
            // different record size.
            AllocationHint(objectCount, RecordSize, updates);
        }
        internal unsafe void AllocationHint(int objectCount, int recordSize, System.Collections.Generic.Dictionary<string, long> updates)
        {
            // The finally block makes sure ThreadSync.Exit runs even when allocating, filling or
            // saving the block throws.
            ThreadSync.Enter(this);
            try
            {
                bool newBlock = false;

                long oldSize;
                // The casts to long keep the products from overflowing int. newSize is the space
                // needed including the block header, and growSize adds 1024 bytes of slack.
                // Example: 1000 Integer rows give newSize 4000 + sizeof(RGX_BlockHeader) and
                // growSize 5024.
                long newSize = (long)objectCount * recordSize + sizeof(RGX_BlockHeader);
                long growSize = (long)objectCount * recordSize + 1024;
                // A negative offset means the column has no block yet, so a block of growSize
                // bytes is allocated under the layer's integer key.
                if (_dataOffset < 0)
                {
                    _dataOffset = ((Project)_layer.Project).AllocateBlock(Tools.GetIntKey(_layer.Key), growSize);
                    oldSize = sizeof(RGX_BlockHeader); // XXX backward compat: allows old code to determine the size with ((PhysicalObjectCount-1)*ColSize) + RGX_BlockHeader.SIZEOF.
                    newBlock = true;
                }
                else
                {
                    // An existing block is reallocated only when it is smaller than newSize.
                    // Otherwise newBlock stays false, and nothing is written back, filled or
                    // saved.
                    long oldTotalSize = ((Project)_layer.Project).GetBlockSize(_dataOffset);
                    oldSize = oldTotalSize;
                    if (oldTotalSize < newSize)
                    {
                        _dataOffset = ((Project)_layer.Project).ReallocateBlock(_dataOffset, growSize, true);
                        newBlock = true;
                    }
                }
                // After an allocation or reallocation, the new offset must be recorded and the new
                // tail filled with the pattern for empty rows.
                if (newBlock)
                {
                    // Layers stored in XML do not write back here. When CreateXml has set
                    // _writeBackInternalOffset and the caller passed a dictionary, the XPath of
                    // the values block is mapped to the new offset. Other layers call WriteBack
                    // directly.
                    if (_layer.StoredInXml)
                    {
                        if (_writeBackInternalOffset >= 0 && updates != null)
                        {
                            // This just queues the updates for later.
                            updates["/layer/column[@id=\"" + _key + "\"]/dataBlock[@type=\"values\"]"] = _dataOffset;
                        }
                    }
                    else
                    {
                        this.WriteBack();
                    }

                    Project project = (Project)_layer.Project;
                    // Owner columns get 0xFF bytes, so each new 4-byte owner key has the bit
                    // pattern of -1, which the owner check in AggregationUpdateHandler (ownerKey
                    // >= 0) skips. Nullable non-integer columns also get 0xFF, and plain columns
                    // get zeros.
                    if (IsOwnerColumn || IsAlternativeOwnerColumn)
                        project.FillBlock(_dataOffset, oldSize, growSize - oldSize, (byte)0xFF, _layer.Key);
                    else if (_nullable)
                    {
                        if (this.Type == ColumnType.Integer)
                        {
                            // XXX Note that this code doesn't work for non-integer columns as the Nullbits are not stored where expected (start of block).
                            // Set the records at the end of the block to NULL
                            CacheBlockStream stream = new CacheBlockStream((Project)_layer.Project, _dataOffset, _layer.Key, false, null);
                            // Stream positions exclude the header, so writing starts right after
                            // the old content. For a fresh block, oldSize is the header size and
                            // the position is 0.
                            stream.Position = oldSize - sizeof(RGX_BlockHeader);
                            try
                            {
                                byte[] nullBlock = new byte[65536];
                                // The 0x80 byte goes into the last byte of each 4-byte record,
                                // aligned to the stream position. Example: at position 0 the marks
                                // fall at buffer offsets 3, 7, 11. At position 6 the tail is 2 and
                                // the first mark is at offset 1, which is stream position 7, the
                                // last byte of the record spanning 4..7.
                                int tail = (int)(stream.Position % 4);
                                for (int offset = (4 - tail - 1); offset < nullBlock.Length; offset += 4)
                                {
                                    nullBlock[offset] = 0x80;
                                }
                                // The tail is written in 64 KiB chunks, the last one shorter.
                                // Because 65536 is a multiple of 4, the pattern stays aligned from
                                // chunk to chunk.
                                long remainder = growSize - oldSize;
                                while (remainder > 0)
                                {
                                    stream.Write(nullBlock, 0, (int)Math.Min(nullBlock.Length, remainder));
                                    remainder -= nullBlock.Length;
                                }
                            }
                            finally
                            {
                                // The stream is closed without saving, and the filled range is
                                // stored by the project.Save call below.
                                stream.CloseWithoutSaving();
                            }
                        }
                        else
                            project.FillBlock(_dataOffset, oldSize, growSize - oldSize, (byte)0xFF, _layer.Key);
                    }
                    else
                        project.FillBlock(_dataOffset, oldSize, growSize - oldSize, (byte)0x00, _layer.Key);
					// Only the newly filled range is saved: growSize - oldSize bytes starting at
					// oldSize.
					project.Save(_dataOffset, oldSize, growSize - oldSize, _layer.Key);
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }
		#endregion

        #region Internal object lookup methods

        /// <summary>
        /// Runs a linear scan over the physical slots and returns the first live row whose owner
        /// key equals key, or -1 if there is none.
        /// </summary>
        internal int FindOwnerKey(int key)
        {

            for (int oid = 0; oid < _layer.PhysicalObjectCount_Impl; ++oid)
            {
                if (!_layer.IsDeletedOrGrouped_Impl(oid) && GetOwnerKey(oid) == key)
                    return oid;
            }
            return -1;
        }

        /// <summary>
        /// Counts the live rows whose owner key equals key, using the same scan and filter as
        /// FindOwnerKey.
        /// </summary>
        internal int CountMembers(int key)
        {
            int result = 0;

            for (int oid = 0; oid < _layer.PhysicalObjectCount_Impl; ++oid)
            {
                if (!_layer.IsDeletedOrGrouped_Impl(oid) && GetOwnerKey(oid) == key)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Owner keys are stored as ordinary integer values, so reading and writing them go through
        /// GetInteger and SetInteger.
        /// </summary>
        public int GetOwnerKey(int unsortedIndex) { return GetInteger(unsortedIndex); }
        internal void SetOwnerKey(int unsortedIndex, int value, Transaction ta, bool fireEvent)
        {
            SetInteger(unsortedIndex, value, ta, fireEvent);
        }

        /// <summary>
        /// Calls handler once for each live row whose integer value equals key, in physical order.
        /// It reads GetInteger directly, which is the value GetOwnerKey returns.
        /// </summary>
        internal void ForEachRowWithOwner(int key, RowHandler handler)
        {
            for (int oid = 0; oid < _layer.PhysicalObjectCount_Impl; ++oid)
            {
                if (!_layer.IsDeletedOrGrouped_Impl(oid) && GetInteger(oid) == key)
                    handler(oid);
            }
        }
        #endregion

        #region Undo and serialization (Memento Pattern)

        /// <summary>
        /// Copies the fields that RestoreState sets back, taking the metadata as a snapshot. Block
        /// offsets such as _dataOffset and _lookupIndexOffset are not included, and RestoreState
        /// leaves them unchanged.
        /// </summary>
        public IMemento CreateMemento()
        {
            Memento memento = new Memento();
            memento.Type = _type;
            memento.Name = _name;
            memento.Decimals = _decimals;
            memento.Length = _length;
            memento.Locked = _locked;
            memento.Visible = _visible;
            memento.UseSeparator = _useSeparator;
            memento.Multiline = _multiline;
            memento.AggregationMode = _aggregationMode;
            memento.DisplayWidth = _displayWidth;
            memento.Alignment = _alignment;
            memento.Font = _font;
            memento.DisplayMode = _displayMode;
            memento.PositiveBarColor = _positiveBarColor;
            memento.NegativeBarColor = _negativeBarColor;
            memento.ColumnSum = _columnSum;
            memento.Minimum = _minimum;
            memento.Maximum = _maximum;
            memento.FormulaString = _formulaString;
            memento.Prefix = _prefix;
            memento.Suffix = _suffix;
            memento.Indexed = _indexed;
            memento.Nullable = _nullable;
            memento.NullObjectCount = _nullObjectCount;
            memento.LinkRelationKey = _linkRelationKey;
            memento.LinkSourceColumnId = _linkSourceColumnId;
            memento.LinkSourceLayer = _linkSourceLayer;
            memento.LinkFilterFormulaString = _linkFilterFormulaString;
            memento.Metadata = _metadata.GetSnapshot();
            memento.ThisColumnBelow = _thisColumnBelow;
            memento.OwnerLayer = _ownerLayer;
            // XXX memento.RevertedOwnerLayer is not set.
            return memento;
        }

        /// <summary>
        /// The body is empty, so a column memento adds no reference count changes to the
        /// dictionary.
        /// </summary>
        public void GetUndoReferenceCountChanges(IMemento memento, System.Collections.Generic.Dictionary<string, int> changes)
        {
        }

        /// <summary>
        /// End user need this, the undo unit needs this.
        /// </summary>
        /// <param name="memento"></param>
        public void RestoreState(IMemento memento)
        {
            // The aggregation mode from before the restore is kept, so that a change of mode alone
            // can force the formula to be rebuilt.
            ColumnAggregationMode originalAggregationMode = _aggregationMode;

            // A memento of any other type makes this cast throw InvalidCastException.
            Column.Memento columnMemento = (Column.Memento)memento;

            _metadata.RestoreState(columnMemento.Metadata);
            // Fields are assigned directly, without the pre and post events that the setters fire.
            _type = columnMemento.Type;
            _name = columnMemento.Name;
            _decimals = columnMemento.Decimals;
            _length = columnMemento.Length;
            _locked = columnMemento.Locked;
            _visible = columnMemento.Visible;
            _useSeparator = columnMemento.UseSeparator;
            _multiline = columnMemento.Multiline;
            _aggregationMode = columnMemento.AggregationMode;
            _displayWidth = columnMemento.DisplayWidth;
            _alignment = columnMemento.Alignment;
            _font = columnMemento.Font;
            _displayMode = columnMemento.DisplayMode;
            _positiveBarColor = columnMemento.PositiveBarColor;
            _negativeBarColor = columnMemento.NegativeBarColor;
            _columnSum = columnMemento.ColumnSum;
            _minimum = columnMemento.Minimum;
            _maximum = columnMemento.Maximum;
            _prefix = columnMemento.Prefix;
            _suffix = columnMemento.Suffix;
            _indexed = columnMemento.Indexed;
            _nullObjectCount = columnMemento.NullObjectCount;
            _nullable = columnMemento.Nullable;
            _ownerLayer = columnMemento.OwnerLayer;
            // Subscriptions for the column below are dropped before _thisColumnBelow changes and
            // made again afterwards, so the handlers follow the restored column.
            DeregisterColumnBelowEvents();
            _thisColumnBelow = columnMemento.ThisColumnBelow;
            RegisterColumnBelowEvents();
            string newFormulaString = columnMemento.FormulaString;
            // The formula object is rebuilt only when its text or the aggregation mode changed.
            // The old formula is disposed and its handler removed, and a new one is created only
            // in Formula mode and then subscribed to FormulaUpdateHandler.
            if (!string.Equals(newFormulaString, _formulaString) || _aggregationMode != originalAggregationMode)
            {
                if (_formula != null)
                {
                    _formula.Dispose();					
                    EventHub.Deregister(FormulaUpdateHandler, _formula);
                }
                _formulaString = newFormulaString;
                if (_aggregationMode == ColumnAggregationMode.Formula)
                    this.CreateFormula(false); // not ForEachScope!
                else
                    _formula = null;
                if (_formula != null)
                    EventHub.Register(FormulaUpdateHandler, _formula);
            }
            // Link settings are applied only when one of the four link values differs. The
            // relation is looked up again by its key, giving null when the key is null or the
            // lookup yields no Relation, and RefreshLinkSources is then called with the restored
            // values.
            if (_linkFilterFormulaString != columnMemento.LinkFilterFormulaString || _linkRelationKey != columnMemento.LinkRelationKey || _linkSourceColumnId != columnMemento.LinkSourceColumnId || _linkSourceLayer != columnMemento.LinkSourceLayer)
            {
                _linkFilterFormulaString = columnMemento.LinkFilterFormulaString;
                _linkRelationKey = columnMemento.LinkRelationKey;
                if (_linkRelationKey == null)
                    _linkRelation = null;
                else
                    _linkRelation = _layer.Project.GetRelation(_linkRelationKey) as Relation;
                _linkSourceColumnId = columnMemento.LinkSourceColumnId;
                _linkSourceLayer = columnMemento.LinkSourceLayer;
                RefreshLinkSources();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Reacts only to post events from this column's formula inside a transaction that is
        /// present and not being replayed. A pending update only marks the column dirty. An event
        /// without a range marks the whole column with index -1, and otherwise each row in the
        /// range is queued on the update cookie.
        /// </summary>
        private void FormulaUpdateHandler(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (ta == null || ta.IsReplay)
                return;
            if (sender != _formula)
                return;
            if (!postEvent)
                return;
            if (type == EventHub.EventType.DataUpdatePending)
            {
                MarkDirty();
                return;
            }
            // enter update cookie handling
            if (args == null || args.Length == 0)
            {
                ta.UpdateCookie.MarkForUpdate(this, -1);
                return;
            }
            // The range indices are resolved against this column's own layer.
            EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
            foreach (int index in range.UnsortedIndices(_layer))
                ta.UpdateCookie.MarkForUpdate(this, index);
        }

        /// <summary>
        /// Handles changes in the link source layer. There is no sender or post-event filter here,
        /// so both pre and post events reach the update cookie.
        /// </summary>
        private void RemoteLinkUpdateHandler(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (ta == null || ta.IsReplay)
                return;
            if (type == EventHub.EventType.DataUpdatePending)
            {
                MarkDirty();
                return;
            }
            if (args == null || args.Length == 0)
            {
                ta.UpdateCookie.MarkForUpdate(this, -1);
                return;
            }
            EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
            // Range indices belong to the source layer. Each one is turned into an object key and
            // mapped across the relation in the direction that leads to this layer. Example: a
            // source object that the relation maps to three objects here marks those three rows.
            foreach (int index in range.UnsortedIndices(_linkSourceLayer))
            {
                int key = _linkSourceLayer.UnsortedIndexToKey_Impl(index);
                if (_layer == _linkRelation.FromLayer_Impl)
                {
                    foreach (int osk in _linkRelation.ConvertObjectKeys_ToFrom_Impl(key))
                        ta.UpdateCookie.MarkForUpdate(this, _layer.GetUnsortedObjectIndex(osk));
                }
                else if (_layer == _linkRelation.ToLayer_Impl)
                {
                    foreach (int osk in _linkRelation.ConvertObjectKeys_FromTo_Impl(key))
                        ta.UpdateCookie.MarkForUpdate(this, _layer.GetUnsortedObjectIndex(osk));
                }
                else
                {
                    // This layer is expected to be one end of the relation, and in builds without
                    // asserts any other case marks nothing.
                    Debug.Assert(false);
                }
            }
        }

        /// <summary>
        /// Applies the same update-cookie handling as FormulaUpdateHandler to events whose range
        /// lies in this column's own layer, with no sender or post-event filter.
        /// </summary>
        private void LocalLinkUpdateHandler(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (ta == null || ta.IsReplay)
                return;

            // Would get here when the layer structure is updated, because the column displays the sum of source col values for links into some parent (module) layer.
            if (type == EventHub.EventType.RelationInvalidateCache)
                return;

            if (type == EventHub.EventType.DataUpdatePending)
            {
                MarkDirty();
                return;
            }
            if (args == null || args.Length == 0)
            {
                ta.UpdateCookie.MarkForUpdate(this, -1);
                return;
            }
            EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
            foreach (int index in range.UnsortedIndices(_layer))
                ta.UpdateCookie.MarkForUpdate(this, index);
        }

        // Handle IOwnerListener events
        private void AggregationUpdateHandler(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Reacts to owner and member changes for columns aggregated from below, and ignores
            // them once the column is deleted or its layer no longer exists.
            if (ta == null || ta.IsReplay)
                return;
            if (!IsAggregatedFromBelow)
                return;
            if (IsDeleted || !_layer.Exists)
                return;
            if (type == EventHub.EventType.DataUpdatePending)
            {
                MarkDirty();
                return;
            }
            if (args == null || args.Length == 0)
            {
                ta.UpdateCookie.MarkForUpdate(this, -1);
                return;
            }
            // Events from this layer carry ranges in this layer, so those rows are marked
            // directly.
            if (sender == _layer)
            {
                // owner data was modified
                EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
                foreach (int index in range.UnsortedIndices(_layer))
                    ta.UpdateCookie.MarkForUpdate(this, index);
            }
            else
            {
                // members were modified
                Column memberColumn = _layer.MemberColumn as Column; // Could be Project surrogate layer key column, which is not internal.Column.
                EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
                // The member column may not be a Column, in which case its owner keys cannot be
                // read here, so the whole column is marked.
                if (memberColumn == null)
                {
                    ta.UpdateCookie.MarkForUpdate(this, -1);
                    return;
                }
                // Member ranges lie in the member layer, and each member's owner key selects the
                // owner row to refresh. Example: members 4 and 7, both owned by key 12, mark the
                // same owner row twice. A negative key is skipped.
                foreach (int index in range.UnsortedIndices(_layer.MemberLayer as Layer))
                {
                    int ownerKey = memberColumn.GetOwnerKey(index);
                    if (ownerKey >= 0)
                        ta.UpdateCookie.MarkForUpdate(this, _layer.GetUnsortedObjectIndex(ownerKey));
                }
            }
        }

        /// <summary>
        /// Calls RefreshLinkSources after a post event from the link source layer, inside a
        /// transaction that is present and not being replayed.
        /// </summary>
        private void SourceRevertHandler(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (ta == null || ta.IsReplay)
                return;
            if (sender != _linkSourceLayer)
                return;
            if (!postEvent)
                return;
            RefreshLinkSources();
        }
        #endregion
    }

	#endregion
}
