/*
 * Writes a layer's state into project storage, keeps its raw data blocks large enough, and
 * captures or restores its recovery state. DoSave is the central path. It saves the layers that
 * own its columns first, makes a temporary layer permanent, flushes every allocated data block,
 * and then writes the layer description either as an XML block or in the older binary layout,
 * depending on the project's minimum version. AllocationHint and ReallocateHiddenBlock grow blocks
 * ahead of time. Each moved offset is written back either through XPath-keyed XML updates or by
 * rewriting the allocation record that sits right after the main block header. A negative offset
 * in _allocData means that block has not been allocated.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;


namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        /// <summary>
        /// Drops from the base layer's undo stack the first transaction that created this layer,
        /// plus every entry at a lower index. Each of those entries is also removed from the
        /// backend's global undo queue. If no entry created this layer, nothing is removed and no
        /// change is announced.
        /// </summary>
        void ClearCreationUndo()
        {
            List<Transaction> uStack = BaseLayer._undoStack;
            for (int i=0; i<uStack.Count; ++i) {
                Transaction t = uStack[i];

                if (t.Created(this)) {
                    // remove this and all transactions "older" than t from the stack

                    for (int j=0; j <= i; ++j) {
                        // Entries must leave the global queue before RemoveRange shifts the list,
                        // because uStack[j] is read by index here.
                        _project.Backend.RemoveFromGlobalUndoQueue(uStack[j]);
                    }
                    // Removes i+1 entries: for a match at index 2, entries 0, 1 and 2 go.
                    uStack.RemoveRange(0, i+1);
                    // The change is announced whenever entries were removed.
                    FireUndoStackChanged();

                    // Only the first matching transaction is handled, since the removal shifted
                    // the indices the loop was using.
                    break;
                }
            }
        }

        /// <summary>
        /// Persists the layer to project storage inside a transaction held under a read lock. The
        /// flag _dirty is cleared only when the method runs to its end without an exception. The
        /// early returns for reverting and for uncached extended data leave _dirty as it was. On
        /// failure the transaction is rolled back and the exception is rethrown, and
        /// CommitTransaction still runs in the finally block.
        /// </summary>
        public unsafe void DoSave()
        {
            if (_reverting) return;

            Transaction t = StartAndGetTransaction();
            try {
                ReadLock(t);
                t.UpdateCookie.Resolve(t); // prevent later that we need to lock strings twice (just for security)

                // Columns that belong to another layer cause that owner layer to be saved first,
                // so this layer's description is written after the data it refers to. The owner
                // save goes through DoSave again and so takes its own transaction.
                foreach (Column c in _columns) {
                    if (c.OwnerLayer != null) {
                        (((Layer) c.OwnerLayer)).DoSave();
                    }
                }

                // Saving turns a temporary layer into a permanent one. Its creation can then no
                // longer be undone, so that transaction and the entries below it are cleared, and
                // the table of contents is rewritten.
                if (_isTemporary) {
                    _isTemporary = false;
                    ClearCreationUndo();
                    _project.SaveTOC();
                }

                // Metadata is saved even when extended data is not cached and the method returns
                // just below.
                SaveMetadata();

                // Records the current member column as the saved value before the early return, so
                // this assignment happens on every save that gets past the reverting check.
                _revertedMemberColumn = _memberColumn;

                // Without cached extended data, none of the data blocks or the layer description
                // are rewritten, no Saved event fires, and _dirty stays set.
                if (!_extendedDataCached) return;

                // The minimum version is read before anything is written and forced on the
                // project. It also picks the storage format below.
                ushort oldMinimumVersion = GetMinimumVersion(false);
                _project.ForceMinimumVersion(oldMinimumVersion);

                _project.ReactToSave();

                // Each data block is saved only if it has been allocated (offset >= 0). The
                // aggregation cell blocks are tracked in their own fields rather than in
                // _allocData.
                if (_allocData.GeoDataOffset >= 0) _project.Save(_allocData.GeoDataOffset, _key);
                if (_allocData.GeoIndexOffset >= 0) _project.Save(_allocData.GeoIndexOffset, _key);
                if (_allocData.GeoPointerListOffset >= 0) _project.Save(_allocData.GeoPointerListOffset, _key);
                if (_allocData.ObjectKeyIndexOffset >= 0) _project.Save(_allocData.ObjectKeyIndexOffset, _key);
                if (_allocData.ObjectKeyOffset >= 0) _project.Save(_allocData.ObjectKeyOffset, _key);
                if (_allocData.SegmentDataOffset >= 0) _project.Save(_allocData.SegmentDataOffset, _key);
                if (_allocData.SortIndexOffset >= 0) _project.Save(_allocData.SortIndexOffset, _key);
                if (_allocData.SortOrderOffset >= 0) _project.Save(_allocData.SortOrderOffset, _key);
                if (_allocData.MapAnchorsOffset >= 0) _project.Save(_allocData.MapAnchorsOffset, _key);
                if (_allocData.HiddenObjectsOffset >= 0) _project.Save(_allocData.HiddenObjectsOffset, _key);
                if (_allocData.DistanceMatrixOffset >= 0) _project.Save(_allocData.DistanceMatrixOffset, _key);
                if (_aggregationCellOffset >= 0) _project.Save(_aggregationCellOffset, _key);
                if (_aggregationCellRefOffset >= 0) _project.Save(_aggregationCellRefOffset, _key);

                bool newXMLApproach = oldMinimumVersion > 2816; // 11.0 and anything newer

                // In the XML format, CreateXml builds the document from the current allocation
                // data, segment point count and tile setting.
                if (newXMLApproach) {
                    /* Save data as XML */
                    XmlDocument doc = CreateXml(true, null, null, null, _allocData,
                        _segmentPointCount, _useTiles, true);

                    // Removed renderers and columns get their write-back offset set to -1, the
                    // value used here for "no position", so they no longer point into this layer's
                    // block.
                    foreach (object o in _removedObjects) {
                        if (o is IBackendRenderer) {
                            (((IBackendRenderer) o)).WriteBackInternalOffset = -1;
                        }
                        else if (o is Column) {
                            (((Column) o)).WriteBackInternalOffset = -1;
                        }
                    }

                    // SaveXmlBlock may return a different offset than _dataOffset, for example
                    // when the block has to move. The returned value is kept, and the table of
                    // contents is rewritten so it can find the block.
                    long offset = _project.SaveXmlBlock(doc, _dataOffset, _key);

                    _dataOffset = offset;
                    _storedInXml = true;
                    _project.SaveTOC();
                }
                else {
                    /* Oops, versions earlier than 11.0. Write CDR content :-( */
                    int size = sizeof (RGX_BlockHeader);

                    // The byte count must match what the writes below produce: block header,
                    // allocation record, layer description, and each column's SpaceNeeded.
                    size += sizeof (RGX_LayerAllocationData) + sizeof (RGX_LayerVariableDescription);
                    foreach (Column c in _columns) {
                        size += c.SpaceNeeded();
                    }

                    // Quickinfo size is 4 bytes for the count, plus 12 per entry, plus the UTF-8
                    // byte length of each non-null prefix and suffix. One entry with prefix "ab"
                    // and no suffix gives 4 + 12 + 2 = 18 bytes.
                    size += 4; // Quickinfo: count
                    for (int i = 0; i < _defaultQuickinfo.Length; ++i) {
                        size += 4 + 4 + 4; // Quickinfo: column ID, prefix length, suffix length
                        if (_defaultQuickinfo[i].Prefix != null) size += Encoding.UTF8.GetByteCount(_defaultQuickinfo[i].Prefix); // Quickinfo: prefix
                        if (_defaultQuickinfo[i].Suffix != null) size += Encoding.UTF8.GetByteCount(_defaultQuickinfo[i].Suffix); // Quickinfo: suffix
                    }

                    // Layout layers store their layout elements after the quickinfo. Other layers
                    // instead store two renderer records.
                    if (_layerType == LayerType.Layout) {
                        foreach (LayoutElement e in _elements) {
                            size += e.GetStorageSize();
                        }

                        // A layout block is allocated when missing and grown when too small, each
                        // time with 1024 bytes of slack beyond the computed size.
                        if (_dataOffset < 0) {
                            _dataOffset = _project.AllocateBlock(Tools.GetIntKey(_key), size + 1024);
                        }
                        else {
                            if(_project.GetBlockSize(_dataOffset) < size ) {
                                long offset = _project.ReallocateBlock(_dataOffset, size + 1024, false);
                                _dataOffset = offset;
                            }
                        }

                        if(_project.GetBlockSize(_dataOffset) < size) {
                            long npos = _project.ReallocateBlock(_dataOffset, size + 1024, false);
                            if (npos != _dataOffset) {
                                _dataOffset = npos;
                                _project.SaveTOC();
                            }
                        }

                        // Write order here is allocation record, layer description, columns,
                        // quickinfo, then elements. Readers of this format depend on that order.
                        BinaryWriter bw = new BinaryWriter(new CacheBlockStream(_project, _dataOffset, _key, false, null));
                        _allocData.WriteTo(bw);

                        RGX_LayerVariableDescription ld = CreateLayerDescription();
                        ld.WriteTo(bw);

                        for (int i = 0; i < _columns.Count; ++i) {
                            // Each column records where its data starts. The value is the stream
                            // position plus the block header size, so it is measured from the
                            // start of the block.
                            _columns[i].WriteBackInternalOffset = bw.BaseStream.Position + sizeof (RGX_BlockHeader);
                            _columns[i].SaveTo(bw, true);
                        }

                        bw.Write(_defaultQuickinfo.Length);
                        for (int i = 0; i < _defaultQuickinfo.Length; ++i) {
                            bw.Write(_defaultQuickinfo[i].ColumnID);
                            if (_defaultQuickinfo[i].Prefix == null) {
                                bw.Write(0);
                            }
                            else {
                                byte[] b = Encoding.UTF8.GetBytes(_defaultQuickinfo[i].Prefix);
                                bw.Write(b.Length);
                                bw.Write(b);
                            }

                            if (_defaultQuickinfo[i].Suffix == null) {
                                bw.Write(0);
                            }
                            else {
                                byte[] b = Encoding.UTF8.GetBytes(_defaultQuickinfo[i].Suffix);
                                bw.Write(b.Length);
                                bw.Write(b);
                            }
                        }


                        foreach (LayoutElement e in _elements) {
                            // Each element receives its own start position in the block, header
                            // included, in the same way as the columns.
                            e.StoreTo(bw, sizeof (RGX_BlockHeader) + bw.BaseStream.Position);
                        }

                        // Removed layout elements are marked as removed and removed columns lose
                        // their write-back offset. Both happen only after everything else has been
                        // written to the stream.
                        foreach (object o in _removedObjects) {
                            if (o is Column) {
                                (((Column) o)).WriteBackInternalOffset = -1;
                            }
                            else if (o is LayoutElement) {
                                (((LayoutElement) o)).MarkAsRemoved();
                            }
                        }

                        bw.Close();
                    }
                    else { /* Not a layout layer */
                        // Each renderer slot takes 6 bytes (a ushort and an int) plus the
                        // renderer's own data size when a renderer is present.
                        if (_defaultRenderer == null) {
                            size += 6; // ver + offset
                        }
                        else {
                            size += 6 + _defaultRenderer.GetDataSize(null);
                        }
                        if (_labelRenderer == null) {
                            size += 6; // ver + offset
                        }
                        else {
                            size += 6 + _labelRenderer.GetDataSize(null);
                        }

                        // Only grows the existing block, with 1024 bytes of slack. The table of
                        // contents is rewritten only if the block actually moved.
                        if(_project.GetBlockSize(_dataOffset) < size) {
                            long npos = _project.ReallocateBlock(_dataOffset, size + 1024, false);
                            if (npos != _dataOffset) {
                                _dataOffset = npos;
                                _project.SaveTOC();
                            }
                        }

                        BinaryWriter bw = new BinaryWriter(new CacheBlockStream(_project, _dataOffset, _key, false, null));
                        _allocData.WriteTo(bw);

                        RGX_LayerVariableDescription ld = CreateLayerDescription();
                        ld.WriteTo(bw);

                        for (int i = 0; i < _columns.Count; ++i) {
                            _columns[i].WriteBackInternalOffset = bw.BaseStream.Position + sizeof (RGX_BlockHeader);
                            _columns[i].SaveTo(bw, true);
                        }

                        bw.Write(_defaultQuickinfo.Length); // <=0 means no valid quickinfo
                        for (int i = 0; i < _defaultQuickinfo.Length; ++i) {
                            bw.Write(_defaultQuickinfo[i].ColumnID);
                            if (_defaultQuickinfo[i].Prefix == null) {
                                bw.Write(0);
                            }
                            else {
                                byte[] b = Encoding.UTF8.GetBytes(_defaultQuickinfo[i].Prefix);
                                bw.Write(b.Length);
                                bw.Write(b);
                            }

                            if (_defaultQuickinfo[i].Suffix == null) {
                                bw.Write(0);
                            }
                            else {
                                byte[] b = Encoding.UTF8.GetBytes(_defaultQuickinfo[i].Suffix);
                                bw.Write(b.Length);
                                bw.Write(b);
                            }
                        }

                        foreach (object o in _removedObjects) {
                            if (o is Column) {
                                (((Column) o)).WriteBackInternalOffset = -1;
                            }
                            else if (o is IBackendRenderer) {
                                (((IBackendRenderer) o)).WriteBackInternalOffset = -1;
                            }
                        }


                        if (_defaultRenderer == null) {
                            {
                                // An absent renderer is written as a zero ushort followed by a
                                // zero int, matching the 6 bytes counted for it above.
                                bw.Write((ushort) (0));
                                bw.Write(0);
                            }
                        }
                        else {
                            // A renderer's write-back offset points past its 6-byte version and
                            // offset prefix, measured from the block start including the header.
                            _defaultRenderer.WriteBackInternalOffset = bw.BaseStream.Position + sizeof (RGX_BlockHeader) + 6;
                            _defaultRenderer.SaveTo(bw, true, null);
                        }
                        if (_labelRenderer == null) {
                            {
                                bw.Write((ushort) (0));
                                bw.Write(0);
                            }
                        }
                        else {
                            _labelRenderer.WriteBackInternalOffset = bw.BaseStream.Position + sizeof (RGX_BlockHeader) + 6;
                            _labelRenderer.SaveTo(bw, true, null);
                        }

                        bw.Close();
                    }

                    // Marks the layer as stored in the binary format, which makes AllocationHint
                    // and ReallocateHiddenBlock patch the raw allocation record instead of the
                    // XML.
                    _storedInXml = false;
                    _project.SaveTOC();
                }


                // The Saved event fires only on the full path, after the layer's data blocks and
                // description have been written.
                EventHub.FireEvent(null, this, EventHub.EventType.Saved, true);
            }
            catch {
                // Rolls back, then rethrows. Because of the rethrow, _dirty = false below is never
                // reached after a failure.
                RollbackTransaction();
                throw; // to upper application level
            }
            finally {
                CommitTransaction(); // no matter if successful or not
            }

            _dirty = false;
        }

        /// <summary>
        /// Writes the key, then the full XML description (the first CreateXml argument is false
        /// here), then the metadata state. Recover reads the XML string and metadata in that same
        /// order.
        /// </summary>
        public override void SaveRecoveryInformation(BinaryWriter bw)
        {
            bw.Write(Key);

            XmlDocument doc = CreateXml(false, null, null, null, _allocData, _segmentPointCount, _useTiles, true);
            bw.Write(doc.OuterXml);

            _metadata.WriteState(bw);
        }

        /// <summary>
        /// Rebuilds the layer from a recovery stream. _extendedLoading is set only while
        /// InitFromXml and the metadata read run, and it is reset even if they throw. The layer is
        /// then marked dirty because the recovered state has not been saved to the project.
        /// </summary>
        public override void Recover(BinaryReader br)
        {
            XmlDocument doc = new XmlDocument();
            string xml = br.ReadString();
            doc.LoadXml(xml);

            _extendedLoading = true;
            try {
                InitFromXml(doc);
                _extendedDataCached = true;

                _metadata.ReadState(br);
            }
            finally {
                _extendedLoading = false;
            }

            _extendedDataCached = true;
            _dirty = true;
        }
                
        /// <summary>
        /// Builds the binary layer description used by the pre-XML format from the layer's counts,
        /// bounding boxes, projection, flags, scale bounds and segment point count.
        /// </summary>
        unsafe RGX_LayerVariableDescription CreateLayerDescription()
        {
            RGX_LayerVariableDescription l = new RGX_LayerVariableDescription();
            l.PhysicalObjectCount = _physicalObjectCount;
            l.LogicalObjectCount = _logicalObjectCount;
            l.ColumnCount = _columns.Count;

            l.BoundingBox = new RGX_BoundingBox(_boundingBox);
            l.ProjectedBoundingBox = _projectedBoundingBox;

            // The projection code bytes are copied into the struct's fixed storage, starting at
            // _DefaultProjectionStart, using the length of the code array.
            byte[] tmp = _defaultProjection.ProjectionCode;
            System.Runtime.InteropServices.Marshal.Copy(tmp, 0, new IntPtr(&l._DefaultProjectionStart), tmp.Length);

            // Bit 0 means segmented and bit 1 means tiles. The fix flags take bit 2 and up. A
            // segmented, tiled layer with fix flags 1 gives 1 | 2 | 4 = 7.
            if (_segmented) l.Flags |= 1;
            if (_useTiles) l.Flags |= 2;
            l.Flags |= (byte) (((int) _fixFlags) << 2);

            l.MinObjectScale = _defaultScaleBounds.MinimumObjectScale;
            l.MaxObjectScale = _defaultScaleBounds.MaximumObjectScale;
            l.MinLabelScale = _defaultScaleBounds.MinimumLabelScale;
            l.MaxLabelScale = _defaultScaleBounds.MaximumLabelScale;

            l.SegmentPointCount = _segmentPointCount;

            return l;
        }

        /// <summary>
        /// Asks every open layout to reallocate its map layers for this layer. Closed layouts are
        /// skipped.
        /// </summary>
        public void ReallocMapLayers()
        {
            foreach (Layout l in _project.Layouts) {
                if (l.IsOpen) l.ReallocMapLayers(this);
            }
        }

        /// <summary>
        /// Grows or creates the layer's data blocks ahead of an import so they can hold the hinted
        /// object count and data sizes. Blocks never shrink, and each new or enlarged block gets
        /// 1024 bytes of slack. Every moved block is recorded under its XPath in newPositions,
        /// which is then passed on to the columns and renderers. The result is written either into
        /// the layer's XML or into the raw allocation record.
        /// </summary>
        public unsafe void AllocationHint(int objectCount, int columnCount, long geodataSizeHint, long segmentDataSizeHint)
        {
            if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // The thread lock is taken before the transaction and released after it commits, so
            // the two finally blocks unwind in reverse order.
            ThreadSync.Enter(this);
            try {
                Transaction t = StartAndGetTransaction();
                try {
                    WriteLock(t);
                    if (!_extendedDataCached) LoadExtendedData();

                    Dictionary<string, long> newPositions = new Dictionary<string, long>();

                    // The object count hint only ever rises: a smaller objectCount leaves the
                    // stored hint unchanged.
                    _objectCountHint = Math.Max(objectCount, _objectCountHint);
                    CacheManager man = Backend.CacheManager;
                    int intKey = Tools.GetIntKey(_key);
                    bool saveAllocData = false;

                    // Only the binary format keeps column descriptions inside the main block, so
                    // only that format needs the main block grown for more columns.
                    if (columnCount > 0 && !StoredInXml) {
                        long fullHeaderSize = _project.GetBlockSize(_dataOffset);
                        long needed = sizeof (RGX_BlockHeader) // main, data header
                                      + sizeof (RGX_LayerAllocationData) // GeoData - PP
                                      + sizeof (RGX_LayerVariableDescription)
                                      + (long) columnCount*(long) sizeof (RGX_ColumnDescription);

                        if (needed > fullHeaderSize) {
                            _dataOffset = _project.ReallocateBlock(_dataOffset, needed, true);
                            _project.SaveTOC();
                            saveAllocData = true;
                        }
                    }

                    // Key, key index, sort order and sort index need 4 bytes per object plus a
                    // header. Map anchors need 8 bytes per object plus a header. For 1000 objects
                    // that is 4000 + header (or 8000 + header), and 1024 more is allocated on top.
                    if (objectCount > 0) {
                        // inctl. block header
                        long rplSize = 8*(long) objectCount + sizeof (RGX_BlockHeader);
                        {
                            long xpectedSize = 4*(long) objectCount + sizeof (RGX_BlockHeader);
                            if (_allocData.ObjectKeyOffset < 0) {
                                _allocData.ObjectKeyOffset = _project.AllocateBlock(intKey, xpectedSize + 1024);
                                newPositions["/layer/dataBlock[@type=\"objectKeys\"]"] =
                                    _allocData.ObjectKeyOffset;
                                saveAllocData = true;
                            }
                            else if (_project.GetBlockSize(_allocData.ObjectKeyOffset) < xpectedSize) {
                                _allocData.ObjectKeyOffset = _project.ReallocateBlock(_allocData.ObjectKeyOffset,
                                    xpectedSize + 1024, true);

                                newPositions["/layer/dataBlock[@type=\"objectKeys\"]"] =
                                    _allocData.ObjectKeyOffset;
                                saveAllocData = true;
                            }

                            if (_allocData.ObjectKeyIndexOffset < 0) {
                                _allocData.ObjectKeyIndexOffset = _project.AllocateBlock(intKey, xpectedSize + 1024);
                                newPositions["/layer/dataBlock[@type=\"objectKeyIndex\"]"] =
                                    _allocData.ObjectKeyIndexOffset;
                                saveAllocData = true;
                            }
                            else if (_project.GetBlockSize(_allocData.ObjectKeyIndexOffset) < xpectedSize) {
                                _allocData.ObjectKeyIndexOffset = _project.ReallocateBlock(_allocData.ObjectKeyIndexOffset,
                                    xpectedSize + 1024, true);

                                newPositions["/layer/dataBlock[@type=\"objectKeyIndex\"]"] =
                                    _allocData.ObjectKeyIndexOffset;
                                saveAllocData = true;
                            }

                            if (_allocData.SortOrderOffset < 0) {
                                _allocData.SortOrderOffset = _project.AllocateBlock(intKey, xpectedSize + 1024);
                                newPositions["/layer/dataBlock[@type=\"sortOrder\"]"] =
                                    _allocData.SortOrderOffset;
                                saveAllocData = true;
                            }
                            else if (_project.GetBlockSize(_allocData.SortOrderOffset) < xpectedSize) {
                                _allocData.SortOrderOffset = _project.ReallocateBlock(_allocData.SortOrderOffset,
                                    xpectedSize + 1024, true);

                                newPositions["/layer/dataBlock[@type=\"sortOrder\"]"] =
                                    _allocData.SortOrderOffset;
                                saveAllocData = true;
                            }

                            if (_allocData.SortIndexOffset < 0) {
                                _allocData.SortIndexOffset = _project.AllocateBlock(intKey, xpectedSize + 1024);
                                newPositions["/layer/dataBlock[@type=\"sortIndex\"]"] =
                                    _allocData.SortIndexOffset;
                                saveAllocData = true;
                            }
                            else if (_project.GetBlockSize(_allocData.SortIndexOffset) < xpectedSize) {
                                _allocData.SortIndexOffset = _project.ReallocateBlock(_allocData.SortIndexOffset,
                                    xpectedSize + 1024, true);

                                newPositions["/layer/dataBlock[@type=\"sortIndex\"]"] =
                                    _allocData.SortIndexOffset;
                                saveAllocData = true;
                            }

                            if (_allocData.MapAnchorsOffset < 0) {
                                _allocData.MapAnchorsOffset = _project.AllocateBlock(intKey, rplSize + 1024);
                                newPositions["/layer/dataBlock[@type=\"mapAnchors\"]"] =
                                    _allocData.MapAnchorsOffset;
                                saveAllocData = true;
                            }
                            else if (_project.GetBlockSize(_allocData.MapAnchorsOffset) < rplSize) {
                                _allocData.MapAnchorsOffset = _project.ReallocateBlock(_allocData.MapAnchorsOffset,
                                    rplSize + 1024, true);

                                newPositions["/layer/dataBlock[@type=\"mapAnchors\"]"] =
                                    _allocData.MapAnchorsOffset;
                                saveAllocData = true;
                            }

                            // Columns size their own blocks for the same object count and add any
                            // moved offsets to newPositions.
                            foreach (Column c in _columns) {
                                c.AllocationHint(objectCount, newPositions);
                            }
                        }
                    }

                    LayerType layerType = _layerType;
                    if (layerType != LayerType.Layout) {
                        if (objectCount > 0) {
                            // Geo pointer lists need 8 bytes per object plus a header. Layout
                            // layers get no geo blocks at all.
                            long geoPointerNeed = 8*(long) objectCount + sizeof (RGX_BlockHeader);
                            if (_allocData.GeoPointerListOffset < 0) {
                                _allocData.GeoPointerListOffset = _project.AllocateBlock(intKey, geoPointerNeed + 1024);
                                newPositions["/layer/dataBlock[@type=\"geoPointers\"]"] =
                                    _allocData.GeoPointerListOffset;
                                saveAllocData = true;
                            }
                            else {
                                long geoPtrSize = _project.GetBlockSize(_allocData.GeoPointerListOffset);
                                if (geoPtrSize < geoPointerNeed) {
                                    _allocData.GeoPointerListOffset = _project.ReallocateBlock(_allocData.GeoPointerListOffset,
                                        geoPointerNeed + 1024, true);

                                    newPositions["/layer/dataBlock[@type=\"geoPointers\"]"] =
                                        _allocData.GeoPointerListOffset;
                                    saveAllocData = true;
                                }
                            }
                        }

                        // Integer arithmetic: a hint of 1,048,576 gives 2*1048576/262144 = 8 tile
                        // descriptions plus 1024 bytes. Any hint below 131,072 gives only the 1024
                        // bytes.
                        if (geodataSizeHint > 0) {
                            int geoIndexNeed = (int) (2*geodataSizeHint/262144*
                                                      sizeof (RGX_TileDescription) + 1024);
                            // This method only grows an existing geo index, and only for tiled
                            // layers. It never creates one.
                            if (_useTiles && _allocData.GeoIndexOffset >= 0) {
                                long giSz = _project.GetBlockSize(_allocData.GeoIndexOffset);
                                if (giSz < geoIndexNeed) {
                                    _allocData.GeoIndexOffset = _project.ReallocateBlock(_allocData.GeoIndexOffset,
                                        geoIndexNeed, true);

                                    newPositions["/layer/dataBlock[@type=\"geoIndex\"]"] =
                                        _allocData.GeoIndexOffset;
                                    saveAllocData = true;
                                }
                            }

                            // Geo data and segment data are sized directly from their hints, plus
                            // 1024 bytes when created or grown.
                            if (_allocData.GeoDataOffset < 0) {
                                _allocData.GeoDataOffset = _project.AllocateBlock(intKey, geodataSizeHint + 1024);
                                newPositions["/layer/dataBlock[@type=\"geoData\"]"] =
                                    _allocData.GeoDataOffset;
                                saveAllocData = true;
                            }
                            else {
                                long gdSz = _project.GetBlockSize(_allocData.GeoDataOffset);
                                if (gdSz < geodataSizeHint) {
                                    _allocData.GeoDataOffset = _project.ReallocateBlock(_allocData.GeoDataOffset,
                                        geodataSizeHint + 1024, true);

                                    newPositions["/layer/dataBlock[@type=\"geoData\"]"] =
                                        _allocData.GeoDataOffset;
                                    saveAllocData = true;
                                }
                            }
                        }

                        if (segmentDataSizeHint > 0) {
                            if (_allocData.SegmentDataOffset < 0) {
                                _allocData.SegmentDataOffset = _project.AllocateBlock(intKey,
                                    segmentDataSizeHint + 1024);

                                newPositions["/layer/dataBlock[@type=\"segmentData\"]"] =
                                    _allocData.SegmentDataOffset;
                                saveAllocData = true;
                            }
                            else {
                                long sdSz = _project.GetBlockSize(_allocData.SegmentDataOffset);
                                if (sdSz < segmentDataSizeHint) {
                                    _allocData.SegmentDataOffset = _project.ReallocateBlock(_allocData.SegmentDataOffset,
                                        segmentDataSizeHint + 1024, true);

                                    newPositions["/layer/dataBlock[@type=\"segmentData\"]"] =
                                        _allocData.SegmentDataOffset;
                                    saveAllocData = true;
                                }
                            }
                        }
                    }

                    // Renderers check newPositions and update any offsets they keep into the moved
                    // blocks.
                    if (_defaultRenderer != null) _defaultRenderer.TestRealloc(newPositions);
                    if (_labelRenderer != null) _labelRenderer.TestRealloc(newPositions);

                    // In the XML format, moved blocks are patched by XPath and nothing happens
                    // when no block moved. In the binary format, the allocation record right after
                    // the main block header is rewritten and saved only if an offset changed.
                    if (StoredInXml) {
                        // update renderer pointers etc...
                        if (newPositions.Count > 0) _project.UpdateXmlOffsets(_dataOffset, _key, newPositions);
                    }
                    else {
                        if (saveAllocData) {
                            fixed (RGX_LayerAllocationData* p = &_allocData) {
                                _project
                                    .WriteFrom(_dataOffset, sizeof (RGX_BlockHeader), p, sizeof (RGX_LayerAllocationData), _key);
                            }

                            _project.Save(_dataOffset, sizeof (RGX_BlockHeader), sizeof (RGX_LayerAllocationData), _key);
                        }
                    }
                }
                finally {
                    CommitTransaction();
                }
            }
            finally {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Sets the default-hidden bit for one object, first making sure the bitmap covers index
        /// unsortedIndex. For index 13 the byte at header + 1 is read, and bit 5 (mask 32) is set
        /// and written back.
        /// </summary>
        public unsafe void SetObjectDefaultHidden_Impl(int unsortedIndex)
        {
            ReallocateHiddenBlock(unsortedIndex + 1);

            CacheManager man = Backend.CacheManager;
            byte b = _project.ReadByte(_allocData.HiddenObjectsOffset, sizeof (RGX_BlockHeader) + (unsortedIndex >> 3), _key);
            b |= (byte) (1 << (unsortedIndex & 7));
            _project.WriteByte(_allocData.HiddenObjectsOffset, sizeof (RGX_BlockHeader) + (unsortedIndex >> 3), b, _key);
        }

        /// <summary>
        /// Makes the hidden-object bitmap hold at least newObjectCount bits, with a minimum of 8
        /// bytes. Bytes added by allocation or growth are zeroed and saved, so new objects start
        /// out not hidden. If the block is already large enough, the method returns without writing
        /// anything.
        /// </summary>
        internal unsafe void ReallocateHiddenBlock(int newObjectCount)
        {
            ThreadSync.Enter(this);
            try {
                int oldSize = 0;
                // Rounds up to whole bytes: 100 objects need 13 bytes, while 10 objects need 2 and
                // get the 8-byte minimum.
                int needed = Math.Max((newObjectCount + 7)/8, 8);

                if (_allocData.HiddenObjectsOffset < 0) {
                    _allocData.HiddenObjectsOffset = _project.AllocateBlock(Tools.GetIntKey(_key),
                        (long) (sizeof (RGX_BlockHeader) + needed));
                    oldSize = 0;
                }
                else {
                    long sz = _project.GetBlockSize(_allocData.HiddenObjectsOffset);
                    if (sz < (sizeof (RGX_BlockHeader) + needed)) {
                        _allocData.HiddenObjectsOffset = _project.ReallocateBlock(_allocData.HiddenObjectsOffset,
                            (long) (sizeof (RGX_BlockHeader) + needed), true);

                        // The old payload size is taken from the size before growth. Growing an
                        // 8-byte bitmap to 13 bytes zeroes only the 5 new bytes at header + 8.
                        oldSize = (int) (sz - sizeof (RGX_BlockHeader));
                    }
                    else return;
                }

                CacheManager man = Backend.CacheManager;
                _project.FillBlock(_allocData.HiddenObjectsOffset, sizeof (RGX_BlockHeader) + oldSize, needed - oldSize, 0,
                    _key);
                _project.Save(_allocData.HiddenObjectsOffset, (long) (sizeof (RGX_BlockHeader) + oldSize),
                    (long) (needed - oldSize), _key);

                // The new block offset is persisted the same way as in AllocationHint: by XPath in
                // the XML, or by rewriting the raw allocation record.
                if (StoredInXml) {
                    // update renderer pointers etc...
                    Dictionary<string, long> newPositions = new Dictionary<string, long>();
                    newPositions["/layer/dataBlock[@type=\"hiddenObjects\"]"] = _allocData.HiddenObjectsOffset;
                    _project.UpdateXmlOffsets(_dataOffset, _key, newPositions);
                }
                else {
                    fixed (RGX_LayerAllocationData* p = &_allocData) {
                        _project
                            .WriteFrom(_dataOffset, sizeof (RGX_BlockHeader), p, sizeof (RGX_LayerAllocationData), _key);
                    }
                    _project.Save(_dataOffset, sizeof (RGX_BlockHeader), sizeof (RGX_LayerAllocationData), _key);
                }
            }
            finally {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Saves the data blocks for undo into the backend's current transaction.
        /// </summary>
        public void SaveAllDataBlocksForUndo()
        {
            Transaction t = Backend.CurrentTransaction;
            SaveAllDataBlocksForUndo(t);
        }

        /// <summary>
        /// Copies the payload (block size minus header) of each allocated block into the
        /// transaction's raw undo data, tagged with a numeric code per block kind. Segment data,
        /// geo index and hidden-object blocks are not captured here. Extended data is loaded first
        /// so _allocData holds the real offsets.
        /// </summary>
        internal unsafe void SaveAllDataBlocksForUndo(Transaction t)
        {
            if (!_extendedDataCached) LoadExtendedData();

            if (_allocData.GeoDataOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.GeoDataOffset);
                t.SaveRawUndoData(this, /* GeodataCode */ 0, _allocData.GeoDataOffset, sizeof (RGX_BlockHeader),
                    (size - sizeof (RGX_BlockHeader)));
            }
            if (_allocData.GeoPointerListOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.GeoPointerListOffset);
                t.SaveRawUndoData(this, /* GeoPtrListCode */ 5, _allocData.GeoPointerListOffset, sizeof (RGX_BlockHeader),
                    (size
                     - sizeof
                         (RGX_BlockHeader)));
            }
            if (_allocData.MapAnchorsOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.MapAnchorsOffset);
                t.SaveRawUndoData(this, /* MapAnchorsCode */ 8, _allocData.MapAnchorsOffset, sizeof (RGX_BlockHeader),
                    (size
                     - sizeof
                         (RGX_BlockHeader)));
            }
            if (_allocData.ObjectKeyIndexOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.ObjectKeyIndexOffset);
                t.SaveRawUndoData(this, /* ObjectKeyIndexCode */ 7, _allocData.ObjectKeyIndexOffset,
                    sizeof (RGX_BlockHeader),
                    (size - sizeof (RGX_BlockHeader)));
            }
            if (_allocData.ObjectKeyOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.ObjectKeyOffset);
                t.SaveRawUndoData(this, /* ObjectKeyCode */ 6, _allocData.ObjectKeyOffset, sizeof (RGX_BlockHeader),
                    (size - sizeof (RGX_BlockHeader)));
            }
            if (_allocData.SortIndexOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.SortIndexOffset);
                t.SaveRawUndoData(this, /* SortIndexCode */ 4, _allocData.SortIndexOffset, sizeof (RGX_BlockHeader),
                    (size - sizeof (RGX_BlockHeader)));
            }
            if (_allocData.SortOrderOffset >= 0) {
                long size = _project.GetBlockSize(_allocData.SortOrderOffset);
                t.SaveRawUndoData(this, /* SortOrderCode */ 3, _allocData.SortOrderOffset, sizeof (RGX_BlockHeader),
                    (size - sizeof (RGX_BlockHeader)));
            }
        }

        /// <summary>
        /// Returns the segment data block offset under a read lock, loading extended data on first
        /// use. The result is negative when no segment block has been allocated.
        /// </summary>
        public long SegmentBlockOffset
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = StartAndGetTransaction();
                try {
                    ReadLock(t);
                    if (!_extendedDataCached) LoadExtendedData();

                    return _allocData.SegmentDataOffset;
                }
                finally {
                    CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Returns 0 for polygon layers that are not segmented, for point layers without cells, and
        /// for every other layer type. Layers with a member column report the base layer's value.
        /// Otherwise a value of 0 or less is computed lazily by the point or polygon routine before
        /// being returned.
        /// </summary>
        public int SegmentPointCount
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = StartAndGetTransaction();
                try {
                    ReadLock(t);
                    if (!_extendedDataCached) LoadExtendedData();

                    if (_layerType == LayerType.Polygon) {
                        if (!Segmented) return 0;
                    }
                    else if (_layerType == LayerType.Point) {
                        if (!IsPointLayerWithCells_Impl) return 0;
                    }
                    else return 0;

                    if (_memberColumn != null) return BaseLayer.SegmentPointCount;

                    if (_segmentPointCount <= 0) {
                        if (_layerType == LayerType.Point) CalculateSegmentPointCount_Point();
                        else CalculateSegmentPointCount_Polygon();
                    }
                    return _segmentPointCount;
                }
                finally {
                    CommitTransaction();
                }
            }
        }
    }
}
