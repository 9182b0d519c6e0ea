/*
 * Stores, copies and edits a map layer's per-object data blocks, and exposes the layer's settings
 * through layout transactions. DuplicateBlocks copies the hidden-object bits and the anchor block
 * into another layer's project in a given object order, then has each renderer do the same.
 * StoreTo writes the layer record, its renderers and its quickinfo lines, and records where each
 * renderer's record lands in the output. CreateMemento and RestoreState take and reapply undo
 * snapshots and keep _removedRenderers in step with them. MarkAsRemoved sets
 * WriteBackInternalOffset to -1, and Revert reads that value to choose whether a renderer is
 * destroyed or reverted. The public accessors start a transaction, take locks, and for changes
 * fire an event before and after the update.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class MapLayer : MapItem, IMapLayer
	{
        /// <summary>
        /// Positions in objectOrder set the slot layout of the new blocks: slot i of each copy
        /// belongs to objectOrder[i], whatever that object's index is in this layer. copiedMapLayer
        /// must hold its renderers in the same order as this layer, and rendererList needs an entry
        /// for every renderer, including the label renderer.
        /// </summary>
        internal unsafe void DuplicateBlocks(MapLayer copiedMapLayer, IList<ImportObjectDescription> objectOrder, Dictionary<IBackendRenderer, Object> rendererList)
        {
            // A negative offset means this layer has no hidden block, so the copy gets none either
            // and keeps its own offset.
            if(_hiddenOffset >= 0)
            {
                // copy hidden block
                BitArray hiddenBits = new BitArray(objectOrder.Count);
                // Bit i is set when the object at position i of the new order is currently hidden
                // in this layer.
                for(int i=0; i<objectOrder.Count; ++i)
                {
                    ImportObjectDescription obj = objectOrder[i];
                    hiddenBits[i] = !IsObjectVisible_Impl(obj.ObjectIndex);
                }
                // Holds one bit per object, rounded up to whole bytes, and never less than 8
                // bytes. For example, 20 objects need (20+7)/8 = 3 bytes, raised to 8, while 100
                // objects need 107/8 = 13 bytes.
                byte[] hiddenBlock = new byte[Math.Max((objectOrder.Count+7)/8, 8)];
                ((ICollection)hiddenBits).CopyTo(hiddenBlock, 0);

                // The allocated block also holds a block header, so the bit data is written and
                // saved at offset sizeof(RGX_BlockHeader), just past the header.
                Int64 chpSize = hiddenBlock.Length + sizeof(RGX_BlockHeader);
                copiedMapLayer._hiddenOffset = ((Project)(copiedMapLayer.Map.Owner.Project)).AllocateBlock(Tools.GetIntKey(copiedMapLayer.Map.Owner.Key), chpSize);
                fixed(byte* hbBase = hiddenBlock)
                {
                    ((Project)(copiedMapLayer.Map.Owner.Project)).WriteFrom(copiedMapLayer._hiddenOffset, sizeof(RGX_BlockHeader), hbBase, hiddenBlock.Length, copiedMapLayer._map.Owner.Key);
                    ((Project)(copiedMapLayer.Map.Owner.Project)).Save(copiedMapLayer._hiddenOffset, sizeof(RGX_BlockHeader), hiddenBlock.Length, copiedMapLayer._map.Owner.Key);
                }
                // The count comes from the block size the project reports, not from
                // objectOrder.Count, so it is the bit capacity of the stored data. For 20 objects
                // the 8-byte minimum gives a count of at least 64.
                copiedMapLayer._hiddenObjCount = (int)((((Project)(copiedMapLayer.Map.Owner.Project)).GetBlockSize(copiedMapLayer._hiddenOffset)-sizeof(RGX_BlockHeader))*8);
            }
            if(_anchorOffset >= 0)
            {
                // The block has one ChartPointStruct slot per object after the header, computed in
                // long so that large counts cannot overflow int.
                Int64 anchorBlockSize = (long)sizeof(ChartPointStruct) * objectOrder.Count + sizeof(RGX_BlockHeader);
                // When the data part would be under 8 bytes, as with an empty order, room for one
                // more struct is added so the block is never just a header.
                if(anchorBlockSize < sizeof(RGX_BlockHeader)+8)
                    anchorBlockSize += sizeof(ChartPointStruct);
                copiedMapLayer._anchorOffset = ((Project)(copiedMapLayer.Map.Owner.Project)).AllocateBlock(Tools.GetIntKey(copiedMapLayer.Map.Owner.Key), anchorBlockSize);
                // ExportBlock reads this layer's anchor block and streams its fixed-size records,
                // in objectOrder order, into the new block through the stream.
                using(CacheBlockStream bs = new CacheBlockStream((Project)(copiedMapLayer.Map.Owner.Project), copiedMapLayer._anchorOffset, copiedMapLayer._map.Owner.Key))
                    ((Project)(_map.Owner.Project)).ExportBlock(bs, objectOrder, sizeof(ChartPointStruct), _anchorOffset, false, 255, _map.Owner.Key);
            }
            // Renderers are paired by index, so copiedMapLayer._renderers must be at least as long
            // as this list.
            for (int i=0; i<_renderers.Count; ++i)
            {
                IBackendRenderer renderer = _renderers[i];
                renderer.DuplicateBlocks(copiedMapLayer._renderers[i], objectOrder, rendererList[renderer]);
            }
            if (_labelRenderer != null)
            {
                _labelRenderer.DuplicateBlocks(copiedMapLayer._labelRenderer, objectOrder, rendererList[_labelRenderer]);
            }
        }

        /// <summary>
        /// Writes the layer record to bw. With saveBlocks set, it also records write-back offsets
        /// and saves the hidden and anchor blocks. The field order here is the stored layout, so
        /// any reader must follow it exactly.
        /// </summary>
        internal override void StoreTo(BinaryWriter bw, long offset, bool saveBlocks, Dictionary<IBackendRenderer, object> exportHints)
        {
            if(saveBlocks)
            {
                // offset is the absolute position of this record. Subtracting the current stream
                // position turns it into a base, so that offset + Position later gives the
                // absolute position of whatever is written next.
                _writeBackInternalOffset = offset;
                offset -= bw.BaseStream.Position;
            }

            // The layer is stored by the integer key from Tools.GetIntKey, and its two block
            // offsets are stored as-is. A negative offset is stored when a block is absent.
            bw.Write(_key);
            bw.Write(Tools.GetIntKey(_layer.Key));
            bw.Write(_hiddenOffset);
            bw.Write(_anchorOffset);
            bw.Write((byte)(_visible ? 1 : 0));
            bw.Write(_scaleBounds.MinimumObjectScale);
            bw.Write(_scaleBounds.MaximumObjectScale);
            bw.Write(_scaleBounds.MinimumLabelScale);
            bw.Write(_scaleBounds.MaximumLabelScale);
            bw.Write((byte)_fixFlags);
            bw.Write(_labelsOnTop);
            // The reserved bool, the five ints, and the default brush, pen and shadow descriptions
            // keep the record layout fixed. They carry nothing of this layer's state.
            bw.Write((bool)false); // (reserved)
            // reserved
            bw.Write((int)0);
            bw.Write((int)0);
            bw.Write((int)0);
            bw.Write((int)0);
            bw.Write((int)-1);
            new RGX_BrushDescription(BrushDescription.CreateDefault()).WriteTo(bw);
            new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(bw);
            new RGX_ShadowDescription(ShadowDescription.CreateDefault()).WriteTo(bw);
            // The renderer count comes before the renderer records so that a reader knows how many
            // to expect.
            bw.Write(_renderers.Count);

            for(int i=0; i<_renderers.Count; ++i)
            {
                IBackendRenderer renderer = _renderers[i];
                // Example: offset 1000 with the stream at 200 on entry gives a base of 800. A
                // renderer record starting at stream position 260 then gets 800 + 260 + 6 = 1066,
                // which is 1000 + (260 - 200) + 6.
                if(saveBlocks)
                    renderer.WriteBackInternalOffset = offset + bw.BaseStream.Position + 6;
                object eh = null;
                // Export hints are optional per renderer, and a renderer with no entry gets null.
                if(exportHints != null && exportHints.ContainsKey(renderer))
                    eh = exportHints[renderer];
                renderer.SaveTo(bw, saveBlocks, eh);
            }
            // When there is no label renderer, a six-byte empty record is written instead: a zero
            // UInt16 followed by a zero int. This keeps the slot present in the layout.
            if(_labelRenderer == null)
            {
                bw.Write((UInt16)0);
                bw.Write((int)0);
            }
            else
            {
                if(saveBlocks)
                    _labelRenderer.WriteBackInternalOffset = offset + bw.BaseStream.Position + 6;
                object eh = null;
                if(exportHints != null && exportHints.ContainsKey(_labelRenderer))
                    eh = exportHints[_labelRenderer];
                _labelRenderer.SaveTo(bw, saveBlocks, eh);
            }
            QuickinfoLine[] qi = Quickinfo;
            // Each quickinfo line is stored as its ColumnID, then a length-prefixed UTF-8 prefix
            // and a length-prefixed UTF-8 suffix. A null string is written as a zero int length
            // with no bytes following.
            bw.Write(qi.Length);
            for(int i=0; i<qi.Length; ++i)
            {
                bw.Write(qi[i].ColumnID);
                if(qi[i].Prefix == null)
                    bw.Write(0);
                else
                {
                    byte[] buf = System.Text.Encoding.UTF8.GetBytes(qi[i].Prefix);
                    bw.Write(buf.Length);
                    bw.Write(buf);
                }
                if(qi[i].Suffix == null)
                    bw.Write(0);
                else
                {
                    byte[] buf = System.Text.Encoding.UTF8.GetBytes(qi[i].Suffix);
                    bw.Write(buf.Length);
                    bw.Write(buf);
                }
            }

            // Removed renderers are not written to this record, so their write-back offsets are
            // cleared to -1. Revert uses that value to destroy them rather than revert them.
            if(saveBlocks)
            {
                foreach(IBackendRenderer rend in _removedRenderers)
                {
                    rend.WriteBackInternalOffset = -1;
                }
                if(_hiddenOffset >= 0)
                {
                    ((Project)(_map.Owner.Project)).Save(_hiddenOffset, _map.Owner.Key);
                }
                if(_anchorOffset >= 0)
                {
                    ((Project)(_map.Owner.Project)).Save(_anchorOffset, _map.Owner.Key);
                }
            }
        }

        /// <summary>
        /// The renderer list is copied into a new array and the quickinfo array is cloned, so later
        /// changes to this layer's lists do not change the snapshot. Both copies are shallow: the
        /// renderer objects themselves are shared with the live layer.
        /// </summary>
        public override IMemento CreateMemento()
        {
            return new Memento()
            {
                Visible = _visible,
                Renderers = _renderers.ToArray(),
                LabelRenderer = _labelRenderer,
                ScaleBounds = _scaleBounds,
                FixFlags = _fixFlags,
                LabelsOnTop = _labelsOnTop,
                Quickinfo = (QuickinfoLine[])_quickinfo.Clone(),
                Parent = _parent,
                Skin = _skin,
            };
        }

        /// <summary>
        /// Undo bookkeeping: adds count references to the base layer's key in changes. Nothing is
        /// added when the layer has no layer reference.
        /// </summary>
        public override void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
        {
            if(_layer != null)
                Transaction.AddReferences(changes, _layer.BaseLayer.Key, count);
        }

        /// <summary>
        /// Reapplies a snapshot from CreateMemento and keeps _removedRenderers in step. Renderers
        /// that come back with the snapshot leave the removed list, and current renderers missing
        /// from the snapshot join it, so Revert and StoreTo still reach them.
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            Memento mem = (Memento)memento;
            _visible = mem.Visible;
            foreach(IBackendRenderer bres in mem.Renderers)
            {
                _removedRenderers.Remove(bres);
            }
            foreach(IBackendRenderer bres in _renderers)
            {
                if(Array.IndexOf(mem.Renderers, bres) < 0)
                    _removedRenderers.Add(bres);
            }
            _renderers = new List<IBackendRenderer>(mem.Renderers);
            // The label renderer is swapped only when the snapshot holds a different object. The
            // outgoing one goes onto the removed list, unless it is null, and the incoming one
            // comes off it.
            if(!object.ReferenceEquals(mem.LabelRenderer, _labelRenderer))
            {
                _removedRenderers.Remove(mem.LabelRenderer);
                if(_labelRenderer != null)
                    _removedRenderers.Add(_labelRenderer);
                _labelRenderer = mem.LabelRenderer;
            }
            _scaleBounds = mem.ScaleBounds;
            _fixFlags = mem.FixFlags;
            _quickinfo = mem.Quickinfo;
            _labelsOnTop = mem.LabelsOnTop;
            _parent = mem.Parent;
            _skin = mem.Skin;
        }

        /// <summary>
        /// An anchor is stored as an offset from the object's geo centroid, at slot objIndex after
        /// the block header. The slot counts only when its stored ObjectKey matches the object at
        /// objIndex; otherwise, and whenever there is no block, the layer's default map anchor is
        /// returned.
        /// </summary>
        public unsafe Point GetGeoAnchorPoint_Impl(int objIndex)
        {
            if(_anchorOffset >= 0)
            {
                // TestGeoAnchorRealloc runs before the slot is read, and the same happens before
                // every write in SetGeoAnchorPoint_Impl.
                TestGeoAnchorRealloc();
                ChartPointStruct cp = new ChartPointStruct();
                ((Project)(_map.Owner.Project)).ReadTo(_anchorOffset, sizeof(RGX_BlockHeader) + (long)sizeof(ChartPointStruct) * objIndex, &cp, sizeof(ChartPointStruct), _map.Owner.Key);
                if(cp.ObjectKey == _layer.UnsortedIndexToKey_Impl(objIndex))
                {
                    Point geoCent = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIndex);
                    // Example: a centroid of (100, 50) with a stored offset of (5, -3) gives the
                    // anchor (105, 47).
                    return new Point(geoCent.X+cp.X, geoCent.Y+cp.Y);
                }
            }
            return _layer.GetMapAnchor_Unsorted_Impl(objIndex);
        }

        /// <summary>
        /// Read the geo anchor point of an object
        /// </summary>
        /// <param name="objectKey">the key of the geo-object</param>
        /// <returns>geo anchor point</returns>
        public Point GetGeoAnchorPoint(int objectKey)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // The read runs under a layout read lock and a layer read lock within one transaction.
            // If it fails, the catch rolls back before rethrowing, and the finally block calls
            // CommitTransaction on every exit.
            Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
            try
            {
                _map.ManagedPage.Layout.ReadLock(ta);
                _layer.ReadLock(ta);
                // The public key is mapped to the object's unsorted index, which is the slot index
                // used in the anchor block.
                return GetGeoAnchorPoint_Impl(_layer.GetUnsortedObjectIndex(objectKey));
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Stores point as an offset from the object's centroid in the anchor slot for objIndex,
        /// tagged with the object's key so that reads can check the slot belongs to it. Example:
        /// point (105, 47) with centroid (100, 50) is stored as (5, -3).
        /// </summary>
        internal unsafe void SetGeoAnchorPoint_Impl(int objIndex, Point point, Transaction ta)
        {
            Point geoCent = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIndex);
            // An anchor equal to the centroid, with no anchor block yet, needs no entry, so the
            // method returns before any block work or undo record.
            if(geoCent.Equals(point) && _anchorOffset < 0)
                return;
            TestGeoAnchorRealloc();
            ChartPointStruct cp = new ChartPointStruct();
            cp.ObjectKey = _layer.UnsortedIndexToKey_Impl(objIndex);
            cp.X = point.X - geoCent.X;
            cp.Y = point.Y - geoCent.Y;
            // The old bytes of exactly this slot are saved for undo before they are overwritten.
            // Without that step, undo could not restore the previous anchor.
            ta.SaveRawUndoData(this, (int)BlockCodes.GeoAnchors, _anchorOffset, sizeof(RGX_BlockHeader) + (long)sizeof(ChartPointStruct) * objIndex, sizeof(ChartPointStruct));
            ((Project)(_map.Owner.Project)).WriteFrom(_anchorOffset, sizeof(RGX_BlockHeader) + (long)sizeof(ChartPointStruct) * objIndex, &cp, sizeof(ChartPointStruct), _map.Owner.Key);
        }

        /// <summary>
        /// Sets the geo anchor point of an object
        /// </summary>
        /// <param name="objectKey">the key of the geo-object</param>
        /// <param name="point">geo-anchor point</param>
        public void SetGeoAnchorPoint(int objectKey, Point point)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // Takes a layout write lock and a layer read lock. It then fires AnchorsChanged before
            // and after the write, using the same object range (unsorted index, sorted index and
            // key), so listeners see both sides of the change.
            Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_SetAnchorPoint");
            try
            {
                _map.ManagedPage.Layout.WriteLock(ta);
                _layer.ReadLock(ta);
                int unsortedIndex = _layer.GetUnsortedObjectIndex(objectKey);
                EventHub.ObjectRange _layerObject = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, false, _layerObject);
                SetGeoAnchorPoint_Impl(unsortedIndex, point, ta);
                EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, true, _layerObject);
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns the offset of a DataBlock corresponding to the given blockCode
        /// </summary>
        /// <param name="blockCode">one of [VisibilityEnablers, GeoAnchors]</param>
        public override long GetBaseOffset(int blockCode)
        {
            // A negative result means the layer has no block of that kind, which matches the
            // offset checks used elsewhere. Any other block code throws ArgumentException.
            switch((BlockCodes)blockCode)
            {
                case BlockCodes.VisibilityEnablers:
                    return _hiddenOffset;
                case BlockCodes.GeoAnchors:
                    return _anchorOffset;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Only the keys of changes are used: they are cast to MapLayerChangeTypes and ORed
        /// together, and the values are ignored. For example, keys of 1 and 4 give 5. When changes
        /// is empty, the result stays 0 and no event fires.
        /// </summary>
        public void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
            MapLayerChangeTypes changeInfo = 0;
            foreach(DictionaryEntry de in changes)
            {
                MapLayerChangeTypes mlct = (MapLayerChangeTypes)de.Key;
                changeInfo = (MapLayerChangeTypes)((int)changeInfo | (int)mlct);
            }
            if(changeInfo != 0)
                FireChanged(changeInfo, null, onlyActiveUser);
        }

        /// <summary>
        /// Clears the write-back offset of the layer and of every renderer it knows, whether
        /// current, label or removed. A later Revert then destroys all of those renderers rather
        /// than reverting them.
        /// </summary>
        internal void MarkAsRemoved()
        {
            _writeBackInternalOffset = -1;
            foreach(IBackendRenderer renderer in _renderers)
            {
                renderer.WriteBackInternalOffset = -1;
            }
            if(_labelRenderer != null)
                _labelRenderer.WriteBackInternalOffset = -1;
            foreach(IBackendRenderer renderer in _removedRenderers)
            {
                renderer.WriteBackInternalOffset = -1;
            }
        }

        internal Int64 WriteBackInternalOffset
        {
            get
            {
                return _writeBackInternalOffset;
            }
        }

        /// <summary>
        /// A renderer with a negative write-back offset has no stored record to go back to, so it
        /// is destroyed; every other renderer is reverted. After that, the project reverts the
        /// hidden and anchor blocks, if they exist.
        /// </summary>
        internal void Revert()
        {
            foreach(IBackendRenderer rend in _renderers)
            {
                if(rend.WriteBackInternalOffset < 0)
                    rend.Destroy();
                else rend.Revert();
            }
            if(_labelRenderer != null)
            {
                if(_labelRenderer.WriteBackInternalOffset < 0)
                    _labelRenderer.Destroy();
                else
                    _labelRenderer.Revert();
            }
            foreach(IBackendRenderer rend in _removedRenderers)
            {
                if(rend.WriteBackInternalOffset < 0)
                    rend.Destroy();
                else rend.Revert();
            }
            if(_hiddenOffset >= 0)
            {
                ((Project)(_map.Owner.Project)).Revert(_hiddenOffset, _map.Owner.Key);
            }
            if(_anchorOffset >= 0)
            {
                ((Project)(_map.Owner.Project)).Revert(_anchorOffset, _map.Owner.Key);
            }
        }

        public VisibilityScaleBounds VisibilityScaleBounds
        {
            get
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
                try
                {
                    _map.ManagedPage.Layout.ReadLock(ta);
                    return _scaleBounds;
                }
                catch
                {
                    _map.ManagedPage.Layout.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.ManagedPage.Layout.CommitTransaction();
                }
            }
            set
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                // The memento is saved after the before-event and before the new bounds are
                // assigned, so undo restores the old bounds.
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_ChangeVisibilityBounds");
                try
                {
                    _map.ManagedPage.Layout.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityBoundsChanged, false);
                    ta.SaveObjectMemento(this);
                    _scaleBounds = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityBoundsChanged, true);
                }
                catch
                {
                    _map.ManagedPage.Layout.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.ManagedPage.Layout.CommitTransaction();
                }
            }
        }

        public bool PensAreLayoutFixed
        {
            get
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
                try
                {
                    _map.ManagedPage.Layout.ReadLock(ta);
                    // Each fixation getter tests a single bit of _fixFlags under a layout read
                    // lock.
                    return (_fixFlags & FixFlags.PensLayoutFixed) != 0;
                }
                catch
                {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public bool SymbolsAreLayoutFixed
        {
            get
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
                try
                {
                    _map.ManagedPage.Layout.ReadLock(ta);
                    return (_fixFlags & FixFlags.SymbolsLayoutFixed) != 0;
                }
                catch
                {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public bool FontsAreLayoutFixed
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
                try
                {
                    _map.ManagedPage.Layout.ReadLock(ta);
                    return (_fixFlags & FixFlags.FontsLayoutFixed) != 0;
                }
                catch
                {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Applies all three fixation choices at once and passes them on to every renderer within
        /// the same transaction. Before and after events fire only for the kinds whose setting
        /// actually changes.
        /// </summary>
        public void AdjustFixation(bool pensAreLayoutFixed, bool symbolsAreLayoutFixed, bool fontsAreLayoutFixed)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_AdjustFixation");
            try
            {
                _map.ManagedPage.Layout.WriteLock(ta);
                ta.SaveObjectMemento(this);
                // XOR with the current getter values marks which of the three settings differ from
                // what is requested. This must happen before _fixFlags is rebuilt, because the
                // getters read it.
                bool pensChanged    = (PensAreLayoutFixed ^ pensAreLayoutFixed);
                bool symbolsChanged = (SymbolsAreLayoutFixed ^ symbolsAreLayoutFixed);
                bool fontsChanged   = (FontsAreLayoutFixed ^ fontsAreLayoutFixed);
                if(pensChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.PenFixationChanged, false);
                if(symbolsChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.SymbolFixationChanged, false);
                if(fontsChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontFixationChanged, false);
                // _fixFlags is rebuilt from scratch, so GeoFixed is always set and any bit not
                // listed here is cleared.
                _fixFlags = FixFlags.GeoFixed;
                if(pensAreLayoutFixed)
                    _fixFlags |= FixFlags.PensLayoutFixed;
                if(symbolsAreLayoutFixed)
                    _fixFlags |= FixFlags.SymbolsLayoutFixed;
                if(fontsAreLayoutFixed)
                    _fixFlags |= FixFlags.FontsLayoutFixed;
                foreach(IBackendRenderer rend in _renderers)
                    rend.AdjustFixation(pensAreLayoutFixed, symbolsAreLayoutFixed, fontsAreLayoutFixed, ta);
                if(_labelRenderer != null)
                    _labelRenderer.AdjustFixation(pensAreLayoutFixed, symbolsAreLayoutFixed, fontsAreLayoutFixed, ta);
                if(pensChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.PenFixationChanged, true);
                if(symbolsChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.SymbolFixationChanged, true);
                if(fontsChanged)
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontFixationChanged, true);
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Converts a pen size so that its fixation matches the layer's pen setting, and returns
        /// false when it already matches and nothing changed. When switching to geo, MinSize and
        /// MaxSize are first widened to include the current layout size; for example, MinSize 2,
        /// MaxSize 6 and Size 8 become MaxSize 8. Only then is Size converted.
        /// </summary>
        internal bool AdjustFixation(ref PenDescription pd)
        {
            if(PensAreLayoutFixed)
            {
                if(pd.Fixation == SizeFixationType.Layout)
                    return false;
                pd.Size = (float)_map.GeoToLayout(pd.Size);
                pd.Fixation = SizeFixationType.Layout;
            }
            else
            {
                if(pd.Fixation == SizeFixationType.Geo)
                    return false;
                pd.MinSize = Math.Min(pd.MinSize, pd.Size);
                pd.MaxSize = Math.Max(pd.MaxSize, pd.Size);
                pd.Size = (float)_map.LayoutToGeo(pd.Size);
                pd.Fixation = SizeFixationType.Geo;
            }
            return true;
        }
        internal bool AdjustFixation(ref FontDescription fd)
        {
            if(FontsAreLayoutFixed)
            {
                if(fd.Fixation == SizeFixationType.Layout)
                    return false;
                fd.Size = (float)_map.GeoToLayout(fd.Size);
                fd.Fixation = SizeFixationType.Layout;
            }
            else
            {
                if(fd.Fixation == SizeFixationType.Geo)
                    return false;
                fd.MinSize = Math.Min(fd.MinSize, fd.Size);
                fd.MaxSize = Math.Max(fd.MaxSize, fd.Size);
                fd.Size = (float)_map.LayoutToGeo(fd.Size);
                fd.Fixation = SizeFixationType.Geo;
            }
            return true;
        }
        /// <summary>
        /// All or nothing: if any element already has the target fixation, the method returns false
        /// and leaves every element unchanged. An empty array converts nothing and returns true.
        /// </summary>
        internal bool AdjustFixation(ref FontDescription[] fd)
        {
            if(FontsAreLayoutFixed)
            {
                for(int i=0; i<fd.Length; ++i)
                {
                    if(fd[i].Fixation == SizeFixationType.Layout)
                        return false;
                }
                for(int i=0; i<fd.Length; ++i)
                {
                    fd[i].Size = (float)_map.GeoToLayout(fd[i].Size);
                    fd[i].Fixation = SizeFixationType.Layout;
                }
            }
            else
            {
                for(int i=0; i<fd.Length; ++i)
                {
                    if(fd[i].Fixation == SizeFixationType.Geo)
                        return false;
                }
                for(int i=0; i<fd.Length; ++i)
                {
                    fd[i].MinSize = Math.Min(fd[i].MinSize, fd[i].Size);
                    fd[i].MaxSize = Math.Max(fd[i].MaxSize, fd[i].Size);
                    fd[i].Size = (float)_map.LayoutToGeo(fd[i].Size);
                    fd[i].Fixation = SizeFixationType.Geo;
                }
            }
            return true;
        }
        /// <summary>
        /// Follows the same rules as the pen overload, using the layer's symbol setting.
        /// </summary>
        internal bool AdjustFixation(ref SymbolDescription sd)
        {
            if(SymbolsAreLayoutFixed)
            {
                if(sd.Fixation == SizeFixationType.Layout)
                    return false;
                sd.Size = (float)_map.GeoToLayout(sd.Size);
                sd.Fixation = SizeFixationType.Layout;
            }
            else
            {
                if(sd.Fixation == SizeFixationType.Geo)
                    return false;
                sd.MinSize = Math.Min(sd.MinSize, sd.Size);
                sd.MaxSize = Math.Max(sd.MaxSize, sd.Size);
                sd.Size = (float)_map.LayoutToGeo(sd.Size);
                sd.Fixation = SizeFixationType.Geo;
            }
            return true;
        }

        public bool LabelsOnTop
        {
            get
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
                try
                {
                    _map.ManagedPage.Layout.ReadLock(ta);
                    return _labelsOnTop;
                }
                catch
                {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.Owner.CommitTransaction();
                }
            }
            set
            {
                if(_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_SetLabelsOnTop");
                try
                {
                    _map.ManagedPage.Layout.WriteLock(ta);
                    // An unchanged value, or a layer without a label renderer, returns before any
                    // event or memento; the finally block still commits the transaction.
                    if(value == _labelsOnTop || _labelRenderer == null)
                        return;
                    EventHub.FireEvent(ta, this, EventHub.EventType.LabelsOnTopChanged, false);
                    ta.SaveObjectMemento(this);
                    _labelsOnTop = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.LabelsOnTopChanged, true);
                }
                catch
                {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public void Connect(IMapLegendElement le)
        {
        }

        internal void DisconnectLegend(Transaction ta)
        {
        }

        /// <summary>
        /// Starts from the initial RectF and grows it with each projected point of every coordinate
        /// part. An object with no points returns the initial rectangle unchanged.
        /// </summary>
        private RectF GetGeoObjectMapBoxUnsorted_Impl(int unsortedIndex, IProjection projection)
        {
            RectF mapBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            IGeoObject go = _layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
            foreach (Point[] part in go.GetCoords())
            {
                foreach (Point pt in part)
                    mapBox = mapBox.AddL(projection.Project(pt));
            }
            return mapBox;
        }

        /// <summary>
        /// Returns the layer's bounds under projection. When the projection equals the layer's
        /// default one, the cached ProjectedBoundingBox is returned; otherwise every object that is
        /// not deleted or grouped is combined into the box.
        /// </summary>
        internal RectF GetLayerMapBox(IProjection projection)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
            try
            {
                _map.ManagedPage.Layout.ReadLock(ta);
                _layer.ReadLock();
                RectF mapBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
                // Layout layers take their rectangles from layout elements, which are looked up by
                // sorted index. Other layers project each geo object's coordinates.
                if(_layer.Type == LayerType.Layout)
                {
                    if(_layer.DefaultProjection.Equals(projection))
                        return _layer.ProjectedBoundingBox;
                    for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if (_layer.IsDeletedOrGrouped_Impl(i))
                            continue;
                        ILayoutElement le = _layer.GetElement(_layer.UnsortedIndexToSortedIndex_Impl(i));
                        mapBox = mapBox.CombineL(le.GetMapRectangle(projection));
                    }
                    return mapBox;
                }
                if (projection.Equals(_layer.DefaultProjection))
                    return _layer.ProjectedBoundingBox;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                {
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                        mapBox = mapBox.CombineL(GetGeoObjectMapBoxUnsorted_Impl(i, projection));
                }
                return mapBox;
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }
    }
}
