/*
 * Stores per-object styling for a layer as palettes of brushes, pens and symbols held in lists,
 * plus project blocks that hold one 4-byte palette index per unsorted object slot. A parallel key
 * block records which object key each slot was last written for. A read of an object's style
 * compares that stored key with the layer's current key and falls back to the last-used palette
 * entry when they differ, and FixReferences rewrites such stale slots before any last-used value
 * changes. Edits run through SetParameter inside a write-locked transaction: they grow blocks
 * through TestRealloc, record raw undo data under block codes that GetBaseOffset resolves, and
 * fire pre- and post-change events over the affected object range. The renderer also serialises
 * itself to binary or XML, exports and duplicates its blocks with palette compaction, and builds a
 * legend entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
#pragma warning disable 1591
    /// <summary>
    /// Each of the three reference blocks and the key block is either absent, with offset -1, or
    /// holds a block header followed by one 4-byte entry per unsorted object index. Entry i of a
    /// reference block is a palette index into _brushes, _pens or _symbols. Entry i of the key
    /// block is the object key that entry was written for. The palette lists are never emptied by
    /// the edit paths shown, so index 0 stays valid wherever a default was added.
    /// </summary>
    public class IndividualRenderer : RendererBase
    {
        /// <summary>
        /// Block codes tag raw undo records passed to SaveRawUndoData, and GetBaseOffset maps a
        /// code back to the block's current offset. The four values must stay distinct and in step
        /// with that switch, because TestRealloc can move a block between the moment undo data is
        /// saved and the moment it is restored.
        /// </summary>
        const int BLOCKCODE_BRUSHIDS = 0;
        const int BLOCKCODE_PENIDS = 1;
        const int BLOCKCODE_SYMBOLIDS = 2;
        const int BLOCKCODE_KEYS = 3;

        /// <summary>
        /// When set, polygon layers draw through DrawTransparent, InitBrushes sets up zero brushes,
        /// Q_BRUSH returns a fully transparent brush and UsesIndividualBrushes reports false; only
        /// SetParameter("TRANSPARENT") and RestoreState change it after loading.
        /// </summary>
        bool _transparent;
        /// <summary>
        /// Offsets of the per-object palette-index blocks inside the project; -1 means the block
        /// does not exist, which every accessor checks before reading or writing.
        /// </summary>
        long _brushRefOffset;
        long _penRefOffset;
        long _symbolRefOffset;
        /// <summary>
        /// Offset of the block holding the object key each slot was written for; KeyOkay and
        /// UpdateKey compare it with the layer's live key to detect slots that now belong to a
        /// different object.
        /// </summary>
        long _keyBlockOffset;
        /// <summary>
        /// Palette indices handed out for objects whose key slot is stale or out of range, and
        /// written into such slots by UpdateKey. Only UpdateLastBrush, UpdateLastPen,
        /// UpdateLastSymbol and RestoreState change them after loading, so FixReferences can run
        /// with the old value first.
        /// </summary>
        int _lastBrushUsed;
        int _lastPenUsed;
        int _lastSymbolUsed;

        /// <summary>
        /// When false, FixReferences does nothing, so stale slots keep reporting the last-used
        /// entries through KeyOkay instead of being rewritten; the flag is not part of the memento,
        /// so undo does not restore it.
        /// </summary>
        bool _referenceFixingActive = true;

        /// <summary>
        /// Cache of skin symbols keyed first by skin name and then by effective scale; null values
        /// are stored too, so a lookup that found nothing is not repeated. GetSymbols clears a
        /// skin's inner dictionary once it holds more than 10 scales.
        /// </summary>
        Dictionary<string, Dictionary<float, SymbolDescription?>> _cachedSkinSymbols = new Dictionary<string, Dictionary<float, SymbolDescription?>>();

        #region Ctor

        /// <summary>
        /// Loads the renderer record from the reader's current position; the base constructor runs
        /// first, so _layer and _owner are set before LoadData reads object counts or allocates
        /// blocks.
        /// </summary>
        public IndividualRenderer(Layer owner, BinaryReader br, long offset)
            : base(owner, null, br, offset)
        {
            LoadData(br);
        }

        /// <summary>
        /// Same as the layer overload but owned by the map layout; a null reader here produces a
        /// blank renderer whose blocks are allocated in the layout's project.
        /// </summary>
        public IndividualRenderer(MapLayer owner, BinaryReader br, long offset)
            : base(owner.Map.Layout, owner, br, offset)
        {
            LoadData(br);
        }

        /// <summary>
        /// After loading from XML the internal write-back offset is set to 1; any non-negative
        /// value lets TestRealloc, WriteBack and DestroyUnnecessaryBlocks report moved block
        /// offsets back to the stored element.
        /// </summary>
        public IndividualRenderer(Layer owner, XmlElement element)
            : base(owner, null)
        {
            LoadData(element);
            _writeBackInternalOffset = 1;
        }

        public IndividualRenderer(MapLayer owner, XmlElement element)
            : base(owner.Map.Layout, owner)
        {
            LoadData(element);
            _writeBackInternalOffset = 1;
        }

        /// <summary>
        /// Reads offsets and last-used indices from attributes and child data-block elements, then
        /// rebuilds the palettes. The position of each brush, pen or symbol element becomes its
        /// palette index, so element order must match the indices stored in the blocks.
        /// </summary>
        void LoadData(XmlElement element)
        {
            _transparent = XmlTools.ParseBooleanAttribute(element, "transparent", false);
            _brushRefOffset = XmlTools.GetDataBlockOffset(element, "brushes");
            _penRefOffset = XmlTools.GetDataBlockOffset(element, "pens");
            _symbolRefOffset = XmlTools.GetDataBlockOffset(element, "symbols");
            _keyBlockOffset = XmlTools.GetDataBlockOffset(element, "objectKeys");
            _lastBrushUsed = XmlTools.ParseIntAttribute(element, "lastBrush", 0);
            _lastPenUsed = XmlTools.ParseIntAttribute(element, "lastPen", 0);
            _lastSymbolUsed = XmlTools.ParseIntAttribute(element, "lastSymbol", 0);

            // The lists are cleared before refilling, so loading over an existing instance does
            // not append to stale palettes.
            _brushes.Clear();
            _pens.Clear();
            _symbols.Clear();

            // SelectNodes returns the child elements in document order; the first brush element
            // becomes index 0, the one all blank and zero-filled slots refer to.
            foreach (XmlElement brushElt in element.SelectNodes("brush"))
            {
                _brushes.Add(XmlTools.ParseBrushElement(brushElt));
            }
            foreach (XmlElement penElt in element.SelectNodes("pen"))
            {
                _pens.Add(XmlTools.ParsePenElement(penElt));
            }
            foreach (XmlElement symbolElt in element.SelectNodes("symbol"))
            {
                _symbols.Add(XmlTools.ParseSymbolElement(symbolElt));
            }
        }

        /// <summary>
        /// loads inner data, if br is null it creates a new blank individual renderer otherwise it loads it from 
        /// the given binary reader
        /// </summary>
        /// <param name="br">the binary reader to load the data from, if null it creates an empty renderer</param>
        unsafe void LoadData(BinaryReader br)
        {
            // A null reader produces a blank renderer. Otherwise the fixed renderer record is
            // read, followed by exactly BrushCount brush, PenCount pen and SymbolCount symbol
            // records, in the same order SaveData writes them.
            if (br != null)
            {
                RGX_IndividualRenderer rendererData = RGX_IndividualRenderer.ReadFrom(br);
                // Any non-zero stored byte counts as transparent, so values other than 1 still
                // load as true.
                _transparent = !(rendererData.Transparent == 0);
                _brushRefOffset = rendererData.BrushRefBlockOffset;
                _penRefOffset = rendererData.PenRefBlockOffset;
                _symbolRefOffset = rendererData.SymbolRefBlockOffset;
                _keyBlockOffset = rendererData.KeyBlockOffset;
                _lastBrushUsed = rendererData.LastBrushUsed;
                _lastPenUsed = rendererData.LastPenUsed;
                _lastSymbolUsed = rendererData.LastSymbolUsed;

                _brushes.Clear();
                _pens.Clear();
                _symbols.Clear();
                // The counts come from the record just read; if they disagree with what follows in
                // the stream, later records are read from the wrong position.
                for (int i = 0; i < rendererData.BrushCount; ++i)
                {
                    _brushes.Add(RGX_BrushDescription.ReadFrom(br).ToBrushDescription());
                }
                for (int i = 0; i < rendererData.PenCount; ++i)
                {
                    _pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
                }
                for (int i = 0; i < rendererData.SymbolCount; ++i)
                {
                    _symbols.Add(RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription());
                }
            }
            else
            {
                // create a blank individual renderer			
                _transparent = false;
                _brushes.Clear();
                _pens.Clear();
                _symbols.Clear();
                // Without a layer there is no object count and no key source, so every block stays
                // absent and the palettes stay empty.
                if (_layer == null)
                {
                    _brushRefOffset = _penRefOffset = _symbolRefOffset = _keyBlockOffset = -1;
                    return;
                }

                // Initial size is 4 bytes per hinted object plus 1024, the same formula
                // TestRealloc uses as its growth target. For example, a hint of 500 gives 3024
                // bytes, so a fresh block passes TestRealloc's current-size check at once.
                long initialOffsetSize = (long)(4 * _layer.ObjectCountHint) + 1024;
                _keyBlockOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), initialOffsetSize);
                // Each slot's key is recorded now so KeyOkay accepts every existing object and the
                // zeros written below count as valid palette indices rather than stale ones.
                for (int unsortedIndex = 0; unsortedIndex < _layer.ObjectCountHint; ++unsortedIndex)
                {
                    _owner.Project.WriteInt(_keyBlockOffset, sizeof(RGX_BlockHeader) + unsortedIndex * 4,
                        _layer.UnsortedIndexToKey_Impl(unsortedIndex), Owner.Key);
                }
                // The filled block is saved at once so the stored keys exist in the project before
                // any reference block points into it.
                _owner.Project.Save(_keyBlockOffset, Owner.Key);

                // Only the blocks the layer type draws with are created: polygons get brush and
                // pen blocks, lines pen only, points symbol only. Each gets a single default
                // palette entry, so the zero-filled slots point at a real entry.
                switch (_layer.Type)
                {
                    case LayerType.ltPolygonLayer:
                        _brushRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), initialOffsetSize);
                        _penRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), initialOffsetSize);
                        _symbolRefOffset = -1;
                        for (int i = 0; i < _layer.ObjectCountHint; ++i)
                        {
                            _owner.Project.WriteInt(_brushRefOffset, sizeof(RGX_BlockHeader) + i * 4, 0, Owner.Key);
                        }
                        _owner.Project.Save(_brushRefOffset, Owner.Key);
                        for (int i = 0; i < _layer.ObjectCountHint; ++i)
                        {
                            _owner.Project.WriteInt(_penRefOffset, sizeof(RGX_BlockHeader) + i * 4, 0, Owner.Key);
                        }
                        _owner.Project.Save(_penRefOffset, Owner.Key);
                        // Index 0 must exist, because every zeroed slot and every fallback to
                        // _lastBrushUsed or _lastPenUsed (still 0 here) resolves to it.
                        BrushDescription newBrush = BrushDescription.CreateDefault();
                        _brushes.Add(newBrush);
                        PenDescription newPen = PenDescription.CreateDefault();
                        _pens.Add(newPen);
                        break;

                    case LayerType.ltLineLayer:
                        _penRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), initialOffsetSize);
                        _brushRefOffset = _symbolRefOffset = -1;
                        for (int i = 0; i < _layer.ObjectCountHint; ++i)
                        {
                            _owner.Project.WriteInt(_penRefOffset, sizeof(RGX_BlockHeader) + i * 4, 0, Owner.Key);
                        }
                        _owner.Project.Save(_penRefOffset, Owner.Key);
                        PenDescription newPen2 = PenDescription.CreateDefault();
                        _pens.Add(newPen2);

                        break;

                    case LayerType.ltPointLayer:
                        _symbolRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), initialOffsetSize);
                        _brushRefOffset = _penRefOffset = -1;
                        for (int i = 0; i < _layer.ObjectCountHint; ++i)
                        {
                            _owner.Project.WriteInt(_symbolRefOffset, sizeof(RGX_BlockHeader) + i * 4, 0, Owner.Key);
                        }
                        _owner.Project.Save(_symbolRefOffset, Owner.Key);
                        SymbolDescription newSymbol = SymbolDescription.CreateDefault();
                        _symbols.Add(newSymbol);

                        break;

                    // Table layers draw nothing: no style blocks.
                    default:
                        _brushRefOffset = _penRefOffset = _symbolRefOffset = -1;
                        break;
                }
            }
        }

        /// <summary>
        /// Event registration is deferred until dependencies are resolved, and skipped when no
        /// layer exists, since RegisterEvents subscribes to layer and map-layer events.
        /// </summary>
        public override void InitDependencies()
        {
            base.InitDependencies();
            if (_layer != null)
            {
                RegisterEvents();
            }
        }

        // for copying
        private IndividualRenderer(Layer l)
            : base(l, null, null, -1)
        {
        }
        // for copying
        private IndividualRenderer(MapLayer ml)
            : base(ml.Map.Layout, ml, null, -1)
        {
        }

        /// <summary>
        /// Creates a copy for another map layer in that layout's project. Brushes and symbols are
        /// copied element by element; each pen gets its own Parts array. Each existing block is
        /// reallocated at its current size in the target project and its payload after the header
        /// is copied, so palette indices and stored keys carry over unchanged.
        /// </summary>
        public override unsafe IBackendRenderer CreateCopy(IMapLayer forMapLayer)
        {
            IndividualRenderer result = new IndividualRenderer((MapLayer)forMapLayer);
            result._brushes = new List<BrushDescription>(_brushes);
            result._pens = new List<PenDescription>();
            foreach (PenDescription pd in _pens)
            {
                // PenDescription is copied by value, but its Parts array is a reference; cloning
                // it keeps later part edits on one renderer from showing up in the other.
                PenDescription pdclone = pd;
                pdclone.Parts = (PenPartDescription[])pd.Parts.Clone();
                result._pens.Add(pdclone);
            }
            result._symbols = new List<SymbolDescription>(_symbols);

            // An absent block stays absent in the copy; otherwise the copy gets a block of the
            // same size so its entry count matches.
            if (_keyBlockOffset < 0)
                result._keyBlockOffset = -1;
            else
            {
                // Only the payload behind the header is copied; the target block's own header from
                // AllocateBlock is kept.
                long keyBlockSize = _owner.Project.GetBlockSize(_keyBlockOffset);
                result._keyBlockOffset = result._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), keyBlockSize);
                _owner.Project.CopyBlockTo(_keyBlockOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._keyBlockOffset, sizeof(RGX_BlockHeader),
                    keyBlockSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                // Each copied block is saved in the target project right after copying.
                result._owner.Project.Save(result._keyBlockOffset, result._owner.Key);
            }

            if (_brushRefOffset < 0)
                result._brushRefOffset = -1;
            else
            {
                long brushRefSize = _owner.Project.GetBlockSize(_brushRefOffset);
                result._brushRefOffset = result._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), brushRefSize);
                _owner.Project.CopyBlockTo(_brushRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._brushRefOffset, sizeof(RGX_BlockHeader),
                    brushRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._brushRefOffset, result._owner.Key);
            }

            if (_penRefOffset < 0)
                result._penRefOffset = -1;
            else
            {
                long penRefSize = _owner.Project.GetBlockSize(_penRefOffset);
                result._penRefOffset = result._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), penRefSize);
                _owner.Project.CopyBlockTo(_penRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._penRefOffset, sizeof(RGX_BlockHeader),
                    penRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._penRefOffset, result._owner.Key);
            }

            if (_symbolRefOffset < 0)
                result._symbolRefOffset = -1;
            else
            {
                long symbolRefSize = _owner.Project.GetBlockSize(_symbolRefOffset);
                result._symbolRefOffset = result._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), symbolRefSize);
                _owner.Project.CopyBlockTo(_symbolRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._symbolRefOffset, sizeof(RGX_BlockHeader),
                    symbolRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._symbolRefOffset, result._owner.Key);
            }
#pragma warning restore 1591

            // Scalar state is copied last; the last-used indices stay valid because the copied
            // palettes have the same length and order.
            result._transparent = _transparent;
            result._lastBrushUsed = _lastBrushUsed;
            result._lastPenUsed = _lastPenUsed;
            result._lastSymbolUsed = _lastSymbolUsed;

            return result;
        }
#pragma warning disable 1591

        // for copying, should not be used by code other than the backend!
        public unsafe IBackendRenderer CreateCopy(ILayer forLayer)
        {
            // Variant for a plain layer; pens are duplicated through Clone and block allocation
            // uses a key derived from the target layer, otherwise the steps match the map-layer
            // overload.
            IndividualRenderer result = new IndividualRenderer((Layer)forLayer);
            result._brushes = new List<BrushDescription>(_brushes);
            result._pens = new List<PenDescription>();
            foreach (PenDescription pd in _pens)
            {
                result._pens.Add(pd.Clone());
            }
#pragma warning restore 1591
            result._symbols = new List<SymbolDescription>(_symbols);

            if (_keyBlockOffset < 0)
                result._keyBlockOffset = -1;
            else
            {
                long keyBlockSize = _owner.Project.GetBlockSize(_keyBlockOffset);
                result._keyBlockOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(forLayer.Key), keyBlockSize);
                _owner.Project.CopyBlockTo(_keyBlockOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._keyBlockOffset, sizeof(RGX_BlockHeader),
                    keyBlockSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._keyBlockOffset, result._owner.Key);
            }

            if (_brushRefOffset < 0)
                result._brushRefOffset = -1;
            else
            {
                long brushRefSize = _owner.Project.GetBlockSize(_brushRefOffset);
                result._brushRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(forLayer.Key), brushRefSize);
                _owner.Project.CopyBlockTo(_brushRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._brushRefOffset, sizeof(RGX_BlockHeader),
                    brushRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._brushRefOffset, result._owner.Key);
            }

            if (_penRefOffset < 0)
                result._penRefOffset = -1;
            else
            {
                long penRefSize = _owner.Project.GetBlockSize(_penRefOffset);
                result._penRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(forLayer.Key), penRefSize);
                _owner.Project.CopyBlockTo(_penRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._penRefOffset, sizeof(RGX_BlockHeader),
                    penRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._penRefOffset, result._owner.Key);
            }

            if (_symbolRefOffset < 0)
                result._symbolRefOffset = -1;
            else
            {
                long symbolRefSize = _owner.Project.GetBlockSize(_symbolRefOffset);
                result._symbolRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(forLayer.Key), symbolRefSize);
                _owner.Project.CopyBlockTo(_symbolRefOffset, sizeof(RGX_BlockHeader),
                    result._owner.Project, result._symbolRefOffset, sizeof(RGX_BlockHeader),
                    symbolRefSize - sizeof(RGX_BlockHeader), false, _owner.Key, result._owner.Key);
                result._owner.Project.Save(result._symbolRefOffset, result._owner.Key);
            }

            result._transparent = _transparent;
            result._lastBrushUsed = _lastBrushUsed;
            result._lastPenUsed = _lastPenUsed;
            result._lastSymbolUsed = _lastSymbolUsed;

            return result;
        }
        #endregion

        #region Events
        /// <summary>
        /// Subscribes HandleEvents to geometry and object changes on the layer and to visibility
        /// changes on the map layer; DeregisterEvents removes all of these in one call, so new
        /// registrations need no matching removal code.
        /// </summary>
        void RegisterEvents()
        {
            // Record the object changed event twice, on object and map layer. Events to the same place are
            // ignored.
            EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
            EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
            EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged); // SelectionChanged not needed here
            // Events raised by this renderer itself also reach HandleEvents, which drops
            // SymbolRedrawn before redrawing.
            EventHub.Register(HandleEvents, this);
        }

        /// <summary>
        /// Removes every registration made for this listener, which Dispose relies on.
        /// </summary>
        void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// one of the handlers for all EventHub events that my invalidate a legend
        /// </summary>
        /// <param name="ta">Transaction to use for the switch to read mode</param>
        /// <param name="sender">Object that signalled the event.</param>
        /// <param name="type">Type of event</param>
        /// <param name="postEvent">True for post-event, false for pre-event</param>
        /// <param name="args">Event-specific arguments</param>
        void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Redraws only for an active renderer of a live, currently visible map layer. Every
            // other combination returns early, so events for hidden layers or inactive renderers
            // cost no drawing.
            if (_mapLayer == null || _mapLayer.Deleted)
                return;
            if (!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale))
                return;
            if (_mapLayer.ActiveRenderer != this)
                return;
            if (type == EventHub.EventType.SymbolRedrawn)
                return;

            RedrawOnEvent(ta, postEvent, args);
        }
        #endregion

        #region Music to dispose by
        /// <summary>
        /// Frees all four blocks and marks each offset -1 before disposing, so GetBaseOffset,
        /// KeyOkay and the other readers see absent blocks instead of freed offsets.
        /// </summary>
        public override void Destroy()
        {
            if (_brushRefOffset >= 0)
            {
                _owner.Project.DeallocateBlock(_brushRefOffset);
                _brushRefOffset = -1;
            }
            if (_penRefOffset >= 0)
            {
                _owner.Project.DeallocateBlock(_penRefOffset);
                _penRefOffset = -1;
            }
            if (_symbolRefOffset >= 0)
            {
                _owner.Project.DeallocateBlock(_symbolRefOffset);
                _symbolRefOffset = -1;
            }
            if (_keyBlockOffset >= 0)
            {
                _owner.Project.DeallocateBlock(_keyBlockOffset);
                _keyBlockOffset = -1;
            }
            Dispose();
        }

        /// <summary>
        /// Deregistration comes before the base dispose, so no event handler runs on a
        /// half-disposed renderer.
        /// </summary>
        public override void Dispose()
        {
            DeregisterEvents();
            base.Dispose();
        }

        /// <summary>
        /// Order matters: FixReferences first writes the old last-used brush into every stale slot,
        /// then the memento captures the old value, and only then does the value change. Calling
        /// FixReferences after the assignment would give stale objects the new brush.
        /// </summary>
        void UpdateLastBrush(int newValue, Transaction ta)
        {
            if (newValue == _lastBrushUsed)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);
            _lastBrushUsed = newValue;
        }

        /// <summary>
        /// Same ordering as UpdateLastBrush, for the pen reference block and _lastPenUsed.
        /// </summary>
        void UpdateLastPen(int newValue, Transaction ta)
        {
            if (newValue == _lastPenUsed)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);
            _lastPenUsed = newValue;
        }

        /// <summary>
        /// Same ordering as UpdateLastBrush, for the symbol reference block and _lastSymbolUsed.
        /// </summary>
        void UpdateLastSymbol(int newValue, Transaction ta)
        {
            if (newValue == _lastSymbolUsed)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);
            _lastSymbolUsed = newValue;
        }
        #endregion

        #region GetParameter
        /// <summary>
        /// Gets one of the members. The member specified by paramKey.
        /// paramKey can have the values:
        /// BRUSH, PEN, SYMBOL, Q_BRUSH, BRUSH_I, Q_PEN, PEN_I, Q_SYMBOL, SYMBOL_I, TRANSPARENT, RECTANGLE, LAST_BRUSH_USED, LAST_PEN_USED, LAST_SYMBOL_USED
        /// </summary>
        /// <param name="paramKey">parameter to get, may be any of: BRUSH, PEN, SYMBOL, Q_BRUSH, BRUSH_I, Q_PEN, PEN_I, Q_SYMBOL, SYMBOL_I, TRANSPARENT, RECTANGLE, LAST_BRUSH_USED, LAST_PEN_USED, LAST_SYMBOL_USED</param>
        /// <param name="keys">parameters differ according to parameter to set</param>
        /// <returns>requested parameter</returns>
        public override object GetParameter(string paramKey, params object[] keys)
        {
            // check if this object is not disposed
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            object ret = null;
            // A read transaction brackets the lookup; the owner's read lock is taken inside it,
            // and the layer lock is added only for keys that map logical indices or compute
            // rectangles.
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                switch (paramKey)
                {
                    // the real get params
                    case "BRUSH":
                        {
                            // BRUSH, PEN and SYMBOL take a logical object index and translate it
                            // to the unsorted slot index the blocks use; the _I and Q_ variants
                            // expect that unsorted index directly.
                            int logicalObjectIndex = (int)keys[0];
                            _layer.ReadLock(ta);
                            int unsortedLayerIndex = _layer.GetUnsortedObjectIndex(logicalObjectIndex);
                            int foundBrushIndex = GetBrushIndex(unsortedLayerIndex);
                            ret = GetBrushDescription(foundBrushIndex);
                            break;
                        }
                    case "BRUSH_I":
                        {
                            // GetInternalIndex
                            int foundBrushIndex = GetBrushIndex((int)keys[0]);
                            ret = GetBrushDescription(foundBrushIndex);
                            break;
                        }
                    // A transparent renderer answers Q_BRUSH with a default brush whose foreground
                    // and background are both transparent, regardless of the object's stored
                    // brush; no other key applies the transparency flag.
                    case "Q_BRUSH":
                        {
                            if (GetTransparent())
                            {
                                BrushDescription result = BrushDescription.CreateDefault();
                                result.Foreground = Color.Transparent;
                                result.Background = Color.Transparent;
                                // This return leaves from inside the try, so the finally block
                                // still closes the transaction.
                                return result;
                            }
                            int foundBrushIndex = GetBrushIndex((int)keys[0]);
                            ret = GetBrushDescription(foundBrushIndex);
                            break;
                        }
                    case "PEN":
                        {
                            int logicalObjectIndex = (int)keys[0];
                            _layer.ReadLock(ta);
                            int unsortedIndex = _layer.GetUnsortedObjectIndex(logicalObjectIndex);
                            int foundPenIndex = GetPenIndex(unsortedIndex);
                            ret = GetPenDescription(foundPenIndex);
                            break;
                        }
                    // Q_PEN and PEN_I share one branch; unlike Q_BRUSH, pens are not replaced when
                    // the renderer is transparent.
                    case "Q_PEN":
                    case "PEN_I":
                        {
                            int foundPenIndex = GetPenIndex((int)keys[0]);
                            ret = GetPenDescription(foundPenIndex);
                            break;
                        }
                    case "SYMBOL":
                        {
                            int logicalObjectIndex = (int)keys[0];
                            _layer.ReadLock(ta);
                            int unsortedObjectIndex = _layer.GetUnsortedObjectIndex(logicalObjectIndex);
                            int foundSymbolIndex = GetSymbolIndex(unsortedObjectIndex);
                            ret = GetSymbolDescription(foundSymbolIndex);
                            break;
                        }
                    case "Q_SYMBOL":
                    case "SYMBOL_I":
                        {
                            int foundSymbolIndex = GetSymbolIndex((int)keys[0]);
                            ret = GetSymbolDescription(foundSymbolIndex);
                            break;
                        }
                    case "TRANSPARENT":
                        ret = GetTransparent();
                        break;
                    // keys[0] is a logical index and keys[1] the map item being rendered; a null
                    // item falls back to this renderer's map layer.
                    case "RECTANGLE":
                        {
                            _layer.ReadLock(ta);
                            int logicalObjectIndex = (int)keys[0];
                            IMapItem renderedMapItem = (IMapItem)keys[1];
                            if (renderedMapItem == null)
                                renderedMapItem = _mapLayer;
                            float effectiveScale = renderedMapItem.Map.Scale;
                            // For a mixin the map scale is divided by its background scale factor.
                            // For example, scale 10000 with factor 2 gives 5000.
                            if (renderedMapItem is MapMixin)
                                effectiveScale /= renderedMapItem.Map.BackgroundScaleFactor;

                            ret = this.GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex(logicalObjectIndex), renderedMapItem, effectiveScale);
                            break;
                        }
                    // An index beyond the palette yields a default description, so callers never
                    // get an out-of-range exception from the LAST_* keys.
                    case "LAST_BRUSH_USED":
                        if (_lastBrushUsed >= _brushes.Count)
                            ret = BrushDescription.CreateDefault();
                        else
                            ret = _brushes[_lastBrushUsed];
                        break;
                    case "LAST_PEN_USED":
                        if (_lastPenUsed >= _pens.Count)
                            ret = PenDescription.CreateDefault();
                        else
                            ret = _pens[_lastPenUsed];
                        break;
                    case "LAST_SYMBOL_USED":
                        if (_lastSymbolUsed >= _symbols.Count)
                            ret = SymbolDescription.CreateDefault();
                        else
                            ret = _symbols[_lastSymbolUsed];
                        break;
                }
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
            return ret;
        }

        /// <summary>
        /// Gets wether or not layer is transparent.
        /// </summary>
        /// <returns>Is the layer transparent</returns>
        private bool GetTransparent()
        {
            return _transparent;
        }
        #endregion

        /// <summary>
        /// Gets the renderer type.
        /// </summary>
        /// <value>The renderer type.</value>
        public override ushort Type
        {
            get { return 1; }
        }

        #region SetParameter
        /// <summary>
        /// Brings the key block in line with the layer. It makes room first, then checks every
        /// physical object slot, and any slot whose stored key differs from the layer's key gets
        /// the current last-used brush, pen and symbol. Disabled entirely while
        /// _referenceFixingActive is false.
        /// </summary>
        internal void FixReferences( Transaction ta )
        {
            if (!_referenceFixingActive)
                return;

            // Growing first guarantees every slot up to the physical object count exists before
            // UpdateKey reads or writes it.
            TestRealloc();
            for( int objIndex = 0; objIndex < _layer.PhysicalObjectCount_Impl; ++objIndex )
                UpdateKey( objIndex, ta );
        }

        /// <summary>
        /// Sets the key block entry to the specified key.
        /// </summary>
        /// <param name="unsortedIndex">Old index.</param>
        /// <param name="ta">Transaction.</param>
        private unsafe void UpdateKey( int unsortedIndex, Transaction ta )
        {
            // Only slots whose stored key differs from the layer's current key are touched, and
            // the style entries of such slots are reset to the last-used indices. Each 4-byte
            // write is recorded for undo first.
            if( _keyBlockOffset < 0 )
                return;

            // Slot position is the block header size plus 4 bytes per index; for example, unsorted
            // index 10 lies 40 bytes past the header.
            long offset = sizeof( RGX_BlockHeader ) + 4 * (long)unsortedIndex;
            int storedKey = _owner.Project.ReadInt( _keyBlockOffset, offset, Owner.Key );
            int trueKey = _layer.UnsortedIndexToKey_Impl( unsortedIndex );
            // A matching key means the slot still belongs to the same object, so its stored
            // palette indices stay as they are.
            if( storedKey == trueKey )
                return;

            // Raw undo data is saved before each write, so undoing restores both the old key and
            // the old palette index of the slot.
            ta.SaveRawUndoData( this, BLOCKCODE_KEYS, _keyBlockOffset, offset, 4 );
            _owner.Project.WriteInt( _keyBlockOffset, offset, trueKey, Owner.Key );

            // A key mismatch means the stored palette indices belong to a different object, so
            // each existing reference block slot is reset to the matching last-used index.
            if( _brushRefOffset >= 0 )
            {
                ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, offset, 4 );
                _owner.Project.WriteInt( _brushRefOffset, offset, _lastBrushUsed, Owner.Key );
            }

            if( _penRefOffset >= 0 )
            {
                ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, offset, 4 );
                _owner.Project.WriteInt( _penRefOffset, offset, _lastPenUsed, Owner.Key );
            }

            if( _symbolRefOffset >= 0 )
            {
                ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, offset, 4 );
                _owner.Project.WriteInt( _symbolRefOffset, offset, _lastSymbolUsed, Owner.Key );
            }
        }

        /// <summary>
        /// unsortedIndex -3 changes all objects, -2 the current selection, and any other value that
        /// one slot. A pre-event is fired over the affected range first and a post-event at the
        /// end. With UpdateFlags.All the -3 case collapses the palette to the single given brush;
        /// other cases merge the update into existing descriptions and store the palette index
        /// GetInternalIndex returns.
        /// </summary>
        private unsafe void SetBrush( int unsortedIndex, BrushDescription brush, BrushDescription.UpdateFlags flags, Transaction ta )
        {
            // A brush block is forced into existence except for the all-objects case, where the
            // palette can shrink to one entry and no per-object indices are needed.
            TestRealloc( brushes: unsortedIndex != -3 );

            // The range starts empty, with each minimum at int.MaxValue and each maximum at -1, so
            // the first Extend call for a selected object sets both bounds.
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            switch( unsortedIndex )
            {
                case -3: // all objects
                    range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    break;
                case -2: // all selected
                    // When every object is selected the full range is used at once, instead of
                    // extending over each selected object.
                    UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                    if( luv.AreAllSelected() )
                        range = new EventHub.ObjectRange(
                            0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    else
                        for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                            if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                                if( luv.IsSelected_Unsorted( i ) )
                                    range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                        _layer.UnsortedIndexToKey_Impl( i ) );
                    break;
                default: // just one
                    range = new EventHub.ObjectRange( unsortedIndex,
                        _layer.UnsortedIndexToSortedIndex_Impl( unsortedIndex ),
                        _layer.UnsortedIndexToKey_Impl( unsortedIndex ) );
                    break;
            }

            // The pre-change event fires before any state changes, so listeners see the old
            // brushes.
            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, false, range );

            if( unsortedIndex == -3 )
            {
                // With every flag set, every object ends on one brush: the palette becomes the
                // single given brush and every existing reference entry is zeroed to point at it.
                if( flags == BrushDescription.UpdateFlags.All )
                {
                    ta.SaveObjectMemento( this );
                    _brushes.Clear();
                    _brushes.Add( brush );
                    if( _brushRefOffset >= 0 )
                    {
                        long blockSize = _owner.Project.GetBlockSize( _brushRefOffset );
                        // Entry count comes from the block size. For example, a block of header
                        // plus 4000 bytes holds 1000 entries, all set to 0 below.
                        int brushCount = (int)((blockSize - sizeof( RGX_BlockHeader )) / 4);
                        long writePos = sizeof( RGX_BlockHeader );
                        // The whole payload is saved for undo before FixReferences and the zeroing
                        // overwrite it, so one undo record restores every object's old index.
                        ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ), blockSize - sizeof( RGX_BlockHeader ) );
                        // FixReferences brings the key block up to date, so the zeros written next
                        // count as valid indices instead of being ignored by KeyOkay as stale
                        // slots.
                        FixReferences( ta );
                        for( int i = 0; i < brushCount; ++i )
                        {
                            _owner.Project.WriteInt( _brushRefOffset, writePos, 0, Owner.Key );
                            writePos += 4;
                        }
                    }
                    // Resetting the last-used brush to 0 keeps it inside the one-entry palette;
                    // its FixReferences call finds no stale slot left.
                    UpdateLastBrush( 0, ta );
                }
                else
                {
                    // With partial flags, each palette entry is updated in place and the reference
                    // block is left alone. Objects keep their own entries, but only the flagged
                    // properties change on each.
                    ta.SaveObjectMemento( this );
                    for( int i = 0; i < _brushes.Count; ++i )
                    {
                        BrushDescription bd = _brushes[i]; // struct copy
                        _brushes[i] = bd.Update( brush, flags );
                    }
                }
            }
            else if( unsortedIndex == -2 )
            {
                UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                // Nothing selected means nothing to change; this returns without touching the
                // palette or the block.
                if( !luv.IsAnySelected() )
                    return;

                FixReferences( ta ); // probably changes almost all values in this rendering rule

                // first search and replace:
                // for all values currently in use: if the brush updated matches the content of another brush, delete that one and replace all occurences
                Dictionary<int, int> oldBrushDict = new Dictionary<int, int>();
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !luv.IsSelected_Unsorted( i ) )
                        continue;
                    long offset = sizeof( RGX_BlockHeader ) + (long)i * 4;
                    int oldVal = _owner.Project.ReadInt( _brushRefOffset, offset, Owner.Key );
                    if( !oldBrushDict.ContainsKey( oldVal ) )
                    {
                        BrushDescription oldBD = GetBrushDescription( oldVal ); // struct copy
                        BrushDescription newBD = oldBD.Update( brush, flags );
                        // GetInternalIndex turns the updated description into a palette index, and
                        // the last-used brush follows it, so newly added or unknown objects pick
                        // up the most recent edit.
                        oldBrushDict[oldVal] = GetInternalIndex( newBD );
                        UpdateLastBrush( oldBrushDict[oldVal], ta );
                    }
                    // Only slots whose index actually changes are written and recorded for undo,
                    // which keeps undo data small when the update maps a brush onto itself.
                    if( oldBrushDict[oldVal] != oldVal )
                    {
                        ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, offset, 4 );
                        _owner.Project.WriteInt( _brushRefOffset, offset, oldBrushDict[oldVal], Owner.Key );
                    }
                }
            }
            else
            {
                // The slot is made current first, so a stale entry is reset to the last-used brush
                // before it is read as the object's old brush.
                UpdateKey( unsortedIndex, ta );

                long offset = sizeof( RGX_BlockHeader ) + (long)unsortedIndex * 4;
                int oldVal = _owner.Project.ReadInt( _brushRefOffset, offset, Owner.Key );

                BrushDescription oldBD = GetBrushDescription( oldVal ); // struct copy

                // NOTE: from here it would be possible and maybe reasonable to search for values with identical value, 
                //		 but: that would probably be a bit too expensive and the performance benefit is (modiciously) small.
                BrushDescription newBD = oldBD.Update( brush, flags );

                // The slot and the last-used brush are updated only when the resulting index
                // differs from the old one; an edit that maps back to the same entry writes
                // nothing.
                int newVal = GetInternalIndex( newBD );
                if( oldVal != newVal )
                {
                    ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, offset, 4 );
                    _owner.Project.WriteInt( _brushRefOffset, offset, newVal, Owner.Key );
                    UpdateLastBrush( newVal, ta );
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, true, range );
        }

        /// <summary>
        /// Follows the same three-way scheme as SetBrush on the pen block and pen palette. For
        /// layout-owned renderers the incoming pen first goes through the map layer's
        /// AdjustFixation.
        /// </summary>
        private unsafe void SetPen( int unsortedIndex, PenDescription pen, PenDescription.UpdateFlags flags, Transaction ta )
        {
            TestRealloc( pens: unsortedIndex != -3 );
            if( _owner is Layout )
                _mapLayer.AdjustFixation( ref pen );

            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            switch( unsortedIndex )
            {
                case -3: // all objects
                    range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    break;
                case -2: // all selected
                    UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                    if( luv.AreAllSelected() )
                        range = new EventHub.ObjectRange(
                            0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    else
                        for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                            if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                                if( luv.IsSelected_Unsorted( i ) )
                                    range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                        _layer.UnsortedIndexToKey_Impl( i ) );
                    break;
                default: // just one
                    range = new EventHub.ObjectRange( unsortedIndex,
                        _layer.UnsortedIndexToSortedIndex_Impl( unsortedIndex ),
                        _layer.UnsortedIndexToKey_Impl( unsortedIndex ) );
                    break;
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, false, range );

            // With every flag set, every object ends on one pen: the palette becomes the single
            // given pen and the block is zeroed; partial flags update every palette entry in place
            // instead.
            if( unsortedIndex == -3 )
            {
                if( flags == PenDescription.UpdateFlags.All )
                {
                    ta.SaveObjectMemento( this );
                    _pens.Clear();
                    _pens.Add( pen );
                    if( _penRefOffset >= 0 )
                    {
                        long blockSize = _owner.Project.GetBlockSize( _penRefOffset );
                        int penCount = (int)((blockSize - sizeof( RGX_BlockHeader )) / 4);
                        long writePos = sizeof( RGX_BlockHeader );
                        ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, sizeof( RGX_BlockHeader ), blockSize - sizeof( RGX_BlockHeader ) );
                        FixReferences( ta );
                        for( int i = 0; i < penCount; ++i )
                        {
                            _owner.Project.WriteInt( _penRefOffset, writePos, 0, Owner.Key );
                            writePos += 4;
                        }
                    }
                    UpdateLastPen( 0, ta );
                }
                else
                {
                    ta.SaveObjectMemento( this );
                    for( int i = 0; i < _pens.Count; ++i )
                    {
                        PenDescription pd = _pens[i]; // struct copy
                        _pens[i] = pd.Update( pen, flags );
                    }
                }
            }
            else if( unsortedIndex == -2 )
            {
                UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                if( !luv.IsAnySelected() )
                    return;

                FixReferences( ta ); // probably changes almost all values in this rendering rule

                // first search and replace:
                // for all values currently in use: if the pen updated matches the content of another pen, delete that one and replace all occurences
                Dictionary<int, int> oldPenDict = new Dictionary<int, int>();
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !luv.IsSelected_Unsorted( i ) )
                        continue;
                    long offset = sizeof( RGX_BlockHeader ) + (long)i * 4;
                    int oldVal = _owner.Project.ReadInt( _penRefOffset, offset, Owner.Key );
                    if( !oldPenDict.ContainsKey( oldVal ) )
                    {
                        PenDescription oldHD = GetPenDescription( oldVal ); // struct copy
                        PenDescription newHD = oldHD.Update( pen, flags );
                        oldPenDict[oldVal] = GetInternalIndex( newHD );
                        UpdateLastPen( oldPenDict[oldVal], ta );
                    }
                    if( oldPenDict[oldVal] != oldVal )
                    {
                        ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, offset, 4 );
                        _owner.Project.WriteInt( _penRefOffset, offset, oldPenDict[oldVal], Owner.Key );
                    }
                }
            }
            else
            {
                // Making the slot current first means a stale slot is read as the last-used pen,
                // not as the previous object's pen.
                UpdateKey( unsortedIndex, ta );

                long offset = sizeof( RGX_BlockHeader ) + (long)unsortedIndex * 4;
                int oldVal = _owner.Project.ReadInt( _penRefOffset, offset, Owner.Key );

                PenDescription oldHD = GetPenDescription( oldVal ); // struct copy

                // NOTE: from here it would be possible and maybe reasonable to search for values with identical value, 
                //		 but: that would probably be a bit too expensive and the performance benefit is (modiciously) small.
                PenDescription newHD = oldHD.Update( pen, flags );

                int newVal = GetInternalIndex( newHD );
                if( oldVal != newVal )
                {
                    ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, offset, 4 );
                    _owner.Project.WriteInt( _penRefOffset, offset, newVal, Owner.Key );
                    UpdateLastPen( newVal, ta );
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, true, range );
        }

        /// <summary>
        /// Multiplies pen Size, MinSize and MaxSize by the scale. It works on every palette entry
        /// for -3, on each distinct pen used by the selection for -2, and on one slot otherwise.
        /// SetParameter passes only positive factors.
        /// </summary>
        private unsafe void ScalePen( int unsortedIndex, float scale, Transaction ta )
        {
            TestRealloc( pens: unsortedIndex != -3 );
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            switch( unsortedIndex )
            {
                case -3: // all objects
                    range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    break;
                case -2: // all selected
                    UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                    if( luv.AreAllSelected() )
                        range = new EventHub.ObjectRange(
                            0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    else
                        for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                            if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                                if( luv.IsSelected_Unsorted( i ) )
                                    range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                        _layer.UnsortedIndexToKey_Impl( i ) );
                    break;
                default: // just one
                    range = new EventHub.ObjectRange( unsortedIndex,
                        _layer.UnsortedIndexToSortedIndex_Impl( unsortedIndex ),
                        _layer.UnsortedIndexToKey_Impl( unsortedIndex ) );
                    break;
            }

            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, false, range );

            if( unsortedIndex == -3 )
            {
                ta.SaveObjectMemento( this );
                for( int i = 0; i < _pens.Count; ++i )
                {
                    PenDescription pd = _pens[i]; // struct copy
                    // A zero-size pen cannot grow by multiplying, so when enlarging it becomes one
                    // point wide instead: in layout units for layout-fixed pens, otherwise
                    // converted to geo units through the map. For example, size 0 with scale 2
                    // becomes one point, while size 0 with scale 0.5 stays 0.
                    if( pd.Size == 0f && scale > 1f )
                    {
                        if( pd.Fixation == SizeFixationType.Layout )
                            pd.Size = (float)UnitConverter.PointToLayoutUnits( 1.0 );
                        else if( _mapLayer != null )
                            pd.Size = (float)_mapLayer.Map.LayoutToGeo( UnitConverter.PointToLayoutUnits( 1.0 ) );
                    }
                    else
                        pd.Size *= scale;
                    pd.MinSize *= scale;
                    pd.MaxSize *= scale;
                    _pens[i] = pd;
                }
            }
            else if( unsortedIndex == -2 )
            {
                UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                if( !luv.IsAnySelected() )
                    return;

                // Scaling by selection merges the new description into the palette through
                // GetInternalIndex; for -3 the palette is edited in place and the block is not
                // touched.
                FixReferences( ta ); // probably changes almost all values in this rendering rule

                // first search and replace:
                // for all values currently in use: if the pen updated matches the content of another pen, delete that one and replace all occurences
                Dictionary<int, int> oldPenDict = new Dictionary<int, int>();
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !luv.IsSelected_Unsorted( i ) )
                        continue;
                    long offset = sizeof( RGX_BlockHeader ) + (long)i * 4;
                    int oldVal = _owner.Project.ReadInt( _penRefOffset, offset, Owner.Key );
                    if( !oldPenDict.ContainsKey( oldVal ) )
                    {
                        PenDescription pd = GetPenDescription( oldVal ); // struct copy
                        if( pd.Size == 0f && scale > 1f )
                        {
                            if( pd.Fixation == SizeFixationType.Layout )
                                pd.Size = (float)UnitConverter.PointToLayoutUnits( 1.0 );
                            else if( _mapLayer != null )
                                pd.Size = (float)_mapLayer.Map.LayoutToGeo( UnitConverter.PointToLayoutUnits( 1.0 ) );
                        }
                        else
                            pd.Size *= scale;
                        pd.MinSize *= scale;
                        pd.MaxSize *= scale;
                        oldPenDict[oldVal] = GetInternalIndex( pd );
                        UpdateLastPen( oldPenDict[oldVal], ta );
                    }
                    if( oldPenDict[oldVal] != oldVal )
                    {
                        ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, offset, 4 );
                        _owner.Project.WriteInt( _penRefOffset, offset, oldPenDict[oldVal], Owner.Key );
                    }
                }
            }
            else
            {
                // Single-object scaling repeats the same zero-size rule on a copy of the object's
                // pen before looking up its palette index.
                UpdateKey( unsortedIndex, ta );

                long offset = sizeof( RGX_BlockHeader ) + (long)unsortedIndex * 4;
                int oldVal = _owner.Project.ReadInt( _penRefOffset, offset, Owner.Key );

                PenDescription pd = GetPenDescription( oldVal ); // struct copy
                if( pd.Size == 0f && scale > 1f )
                {
                    if( pd.Fixation == SizeFixationType.Layout )
                        pd.Size = (float)UnitConverter.PointToLayoutUnits( 1.0 );
                    else if( _mapLayer != null )
                        pd.Size = (float)_mapLayer.Map.LayoutToGeo( UnitConverter.PointToLayoutUnits( 1.0 ) );
                }
                else
                    pd.Size *= scale;
                pd.MinSize *= scale;
                pd.MaxSize *= scale;
                int newVal = GetInternalIndex( pd );
                if( oldVal != newVal )
                {
                    ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, offset, 4 );
                    _owner.Project.WriteInt( _penRefOffset, offset, newVal, Owner.Key );
                    UpdateLastPen( newVal, ta );
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, true, range );
        }

        /// <summary>
        /// Same structure as SetBrush for the symbol block and symbol palette. For layout-owned
        /// renderers the incoming symbol first goes through the map layer's AdjustFixation.
        /// </summary>
        private unsafe void SetSymbol( int unsortedIndex, SymbolDescription symbol, SymbolDescription.UpdateFlags flags, Transaction ta )
        {
            TestRealloc( symbols: unsortedIndex != -3 );
            if (_owner is Layout)
                _mapLayer.AdjustFixation( ref symbol );
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            switch( unsortedIndex )
            {
                case -3: // all objects
                    range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    break;
                case -2: // all selected
                    UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                    if( luv.AreAllSelected() )
                        range = new EventHub.ObjectRange(
                            0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    else
                        for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                            if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                                if( luv.IsSelected_Unsorted( i ) )
                                    range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                        _layer.UnsortedIndexToKey_Impl( i ) );
                    break;
                default: // just one
                    range = new EventHub.ObjectRange( unsortedIndex,
                        _layer.UnsortedIndexToSortedIndex_Impl( unsortedIndex ),
                        _layer.UnsortedIndexToKey_Impl( unsortedIndex ) );
                    break;
            }

            EventHub.FireEvent( ta, this, EventHub.EventType.SymbolChanged, false, range );

            if( unsortedIndex == -3 )
            {
                // With every flag set, the palette becomes the single given symbol and every
                // existing entry is zeroed; otherwise each palette entry is updated in place.
                if( flags == SymbolDescription.UpdateFlags.All )
                {
                    ta.SaveObjectMemento( this );
                    _symbols.Clear();
                    _symbols.Add( symbol );
                    if( _symbolRefOffset >= 0 )
                    {
                        long blockSize = _owner.Project.GetBlockSize( _symbolRefOffset );
                        int symbolCount = (int)((blockSize - sizeof( RGX_BlockHeader )) / 4);
                        long writePos = sizeof( RGX_BlockHeader );
                        ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, sizeof( RGX_BlockHeader ), blockSize - sizeof( RGX_BlockHeader ) );
                        FixReferences( ta );
                        for( int i = 0; i < symbolCount; ++i )
                        {
                            _owner.Project.WriteInt( _symbolRefOffset, writePos, 0, Owner.Key );
                            writePos += 4;
                        }
                    }
                    UpdateLastSymbol( 0, ta );
                }
                else
                {
                    ta.SaveObjectMemento( this );
                    for( int i = 0; i < _symbols.Count; ++i )
                    {
                        SymbolDescription bd = _symbols[i]; // struct copy
                        _symbols[i] = bd.Update( symbol, flags );
                    }
                }
            }
            else if( unsortedIndex == -2 )
            {

                UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                if( !luv.IsAnySelected() )
                    return;

                FixReferences( ta ); // probably changes almost all values in this rendering rule

                // first search and replace:
                // for all values currently in use: if the symbol updated matches the content of another symbol, delete that one and replace all occurences
                Dictionary<int, int> oldSymbolDict = new Dictionary<int, int>();
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !luv.IsSelected_Unsorted( i ) )
                        continue;
                    long offset = sizeof( RGX_BlockHeader ) + (long)i * 4;
                    int oldVal = _owner.Project.ReadInt( _symbolRefOffset, offset, Owner.Key );
                    if( !oldSymbolDict.ContainsKey( oldVal ) )
                    {
                        SymbolDescription oldSD = GetSymbolDescription( oldVal ); // struct copy
                        SymbolDescription newSD = oldSD.Update( symbol, flags );
                        oldSymbolDict[oldVal] = GetInternalIndex( newSD );
                        UpdateLastSymbol( oldSymbolDict[oldVal], ta );
                    }
                    if( oldSymbolDict[oldVal] != oldVal )
                    {
                        ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, offset, 4 );
                        _owner.Project.WriteInt( _symbolRefOffset, offset, oldSymbolDict[oldVal], Owner.Key );
                    }
                }
            }
            else
            {
                UpdateKey( unsortedIndex, ta );

                long offset = sizeof( RGX_BlockHeader ) + (long)unsortedIndex * 4;
                int oldVal = _owner.Project.ReadInt( _symbolRefOffset, offset, Owner.Key );

                SymbolDescription oldSD = GetSymbolDescription( oldVal ); // struct copy

                // NOTE: from here it would be possible and maybe reasonable to search for values with identical value, 
                //		 but: that would probably be a bit too expensive and the performance benefit is (modiciously) small.
                SymbolDescription newSD = oldSD.Update( symbol, flags );

                int newVal = GetInternalIndex( newSD );
                if( oldVal != newVal )
                {
                    ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, offset, 4 );
                    _owner.Project.WriteInt( _symbolRefOffset, offset, newVal, Owner.Key );
                    UpdateLastSymbol( newVal, ta );
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.SymbolChanged, true, range );
        }

        /// <summary>
        /// Multiplies symbol Size, MinSize and MaxSize by the factor over the same three index
        /// cases as SetSymbol. Unlike ScalePen there is no special case for zero size, so a
        /// zero-size symbol stays 0.
        /// </summary>
        private unsafe void ScaleSymbol( int unsortedIndex, float factor, Transaction ta )
        {
            TestRealloc( symbols: unsortedIndex != -3 );
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            switch( unsortedIndex )
            {
                case -3: // all objects
                    range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    break;
                case -2: // all selected
                    UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                    if( luv.AreAllSelected() )
                        range = new EventHub.ObjectRange(
                            0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
                    else
                        for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                            if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                                if( luv.IsSelected_Unsorted( i ) )
                                    range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                        _layer.UnsortedIndexToKey_Impl( i ) );
                    break;
                default: // just one
                    range = new EventHub.ObjectRange( unsortedIndex,
                        _layer.UnsortedIndexToSortedIndex_Impl( unsortedIndex ),
                        _layer.UnsortedIndexToKey_Impl( unsortedIndex ) );
                    break;
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.SymbolChanged, false, range );

            if( unsortedIndex == -3 )
            {
                // All-objects scaling changes each palette entry in place, so the reference block
                // needs no writes.
                ta.SaveObjectMemento( this );
                for( int i = 0; i < _symbols.Count; ++i )
                {
                    SymbolDescription sd = _symbols[i]; // struct copy
                    sd.Size *= factor;
                    sd.MinSize *= factor;
                    sd.MaxSize *= factor;
                    _symbols[i] = sd;
                }
            }
            else if( unsortedIndex == -2 )
            {
                UserLayerView luv = (UserLayerView)_layer.CurrentUserView;
                if( !luv.IsAnySelected() )
                    return;

                // Selection scaling merges the resized descriptions through GetInternalIndex and
                // rewrites only slots whose index changes.
                FixReferences( ta ); // probably changes almost all values in this rendering rule

                // first search and replace:
                // for all values currently in use: if the symbol updated matches the content of another symbol, delete that one and replace all occurences
                Dictionary<int, int> oldSymbolDict = new Dictionary<int, int>();
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !luv.IsSelected_Unsorted( i ) )
                        continue;
                    long offset = sizeof( RGX_BlockHeader ) + (long)i * 4;
                    int oldVal = _owner.Project.ReadInt( _symbolRefOffset, offset, Owner.Key );
                    if( !oldSymbolDict.ContainsKey( oldVal ) )
                    {
                        SymbolDescription sd = GetSymbolDescription( oldVal ); // struct copy
                        sd.Size *= factor;
                        sd.MinSize *= factor;
                        sd.MaxSize *= factor;
                        oldSymbolDict[oldVal] = GetInternalIndex( sd );
                        UpdateLastSymbol( oldSymbolDict[oldVal], ta );
                    }
                    if( oldSymbolDict[oldVal] != oldVal )
                    {
                        ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, offset, 4 );
                        _owner.Project.WriteInt( _symbolRefOffset, offset, oldSymbolDict[oldVal], Owner.Key );
                    }
                }
            }
            else
            {
                // Single-object scaling makes the slot current before reading its old symbol.
                UpdateKey( unsortedIndex, ta );

                long offset = sizeof( RGX_BlockHeader ) + (long)unsortedIndex * 4;
                int oldVal = _owner.Project.ReadInt( _symbolRefOffset, offset, Owner.Key );

                SymbolDescription sd = GetSymbolDescription( oldVal ); // struct copy
                sd.Size *= factor;
                sd.MinSize *= factor;
                sd.MaxSize *= factor;

                int newVal = GetInternalIndex( sd );
                if( oldVal != newVal )
                {
                    ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, offset, 4 );
                    _owner.Project.WriteInt( _symbolRefOffset, offset, newVal, Owner.Key );
                    UpdateLastSymbol( newVal, ta );
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.SymbolChanged, true, range );
        }

        /// <summary>
        /// Sets one of the members, if appropriate. The member specified by paramKey.
        /// paramKey can have the values:
        /// BRUSH, PEN, SYMBOL, MULTIBRUSH, BRUSH_I, PEN_I, SCALE_PEN, SYMBOL_I, SCALE_SYMBOL, TRANSPARENT, REFERENCE_FIXING_ACTIVE
        /// </summary>
        /// <param name="paramKey">the parameter to set: BRUSH, PEN, SYMBOL, MULTIBRUSH, BRUSH_I, PEN_I, SCALE_PEN, SYMBOL_I,
        ///		SCALE_SYMBOL, TRANSPARENT, REFERENCE_FIXING_ACTIVE
        /// </param>
        /// <param name="parameters">differs according to paramKey</param>
        public override void SetParameter( string paramKey, params object[] parameters )
        {
            // check if this object is not disposed
            if( _disposed )
                throw new ObjectDisposedException( MethodInfo.GetCurrentMethod().DeclaringType.FullName );

            // Every change runs inside a named write transaction. The owner's write lock is held
            // for all of it, so the memento and raw undo data recorded by the helpers belong to
            // one undoable step.
            Transaction ta = _owner.StartAndGetTransaction( "TA_FormatObject" );

            try
            {
                _owner.WriteLock( ta );

                switch( paramKey )
                {
                    case "BRUSH":
                        {
                            // Non-negative indices are logical and are mapped to unsorted slots;
                            // the negative codes -2 (selection) and -3 (all) pass through
                            // unchanged. A logical index the layer cannot map throws
                            // IndexOutOfRangeException.
                            int unsortedIndex = (int)parameters[0];
                            if( unsortedIndex >= 0 )
                            {
                                unsortedIndex = _layer.GetUnsortedObjectIndex( unsortedIndex );
                                if( unsortedIndex < 0 )
                                    throw new IndexOutOfRangeException();
                            }
                            // A third parameter, when present, must be the boxed flags enum;
                            // without it every property of the given brush is applied.
                            if( parameters.Length > 2 )
                                SetBrush( unsortedIndex, (BrushDescription)parameters[1], (BrushDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetBrush( unsortedIndex, (BrushDescription)parameters[1], BrushDescription.UpdateFlags.All, ta );
                        }
                        break;
                    // BRUSH_I takes the unsorted slot index directly, so no logical-to-unsorted
                    // mapping is done.
                    case "BRUSH_I":
                        {
                            if( parameters.Length > 2 )
                                SetBrush( (int)parameters[0], (BrushDescription)parameters[1], (BrushDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetBrush( (int)parameters[0], (BrushDescription)parameters[1], BrushDescription.UpdateFlags.All, ta );
                        }
                        break;
                    // Only -3 selects all objects; any other index value, including a real object
                    // index, means the current selection.
                    case "MULTIBRUSH":
                        {
                            int unsortedIndex = (int)parameters[0];
                            var brushes = (BrushDescription[])parameters[1];
                            SetMultibrush( brushes, unsortedIndex == -3, ta );
                            break;
                        }
                    case "PEN":
                        {
                            int unsortedIndex = (int)parameters[0];
                            if( unsortedIndex >= 0 )
                            {
                                unsortedIndex = _layer.GetUnsortedObjectIndex( unsortedIndex );
                                if( unsortedIndex < 0 )
                                    throw new IndexOutOfRangeException();
                            }
                            if( parameters.Length > 2 )
                                SetPen( unsortedIndex, (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetPen( unsortedIndex, (PenDescription)parameters[1], PenDescription.UpdateFlags.All, ta );
                        }
                        break;
                    case "PEN_I":
                        {
                            if( parameters.Length > 2 )
                                SetPen( (int)parameters[0], (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetPen( (int)parameters[0], (PenDescription)parameters[1], PenDescription.UpdateFlags.All, ta );
                        }
                        break;
                    case "SCALE_PEN":
                        {
                            int unsortedIndex = (int)parameters[0];
                            if( unsortedIndex >= 0 )
                            {
                                unsortedIndex = _layer.GetUnsortedObjectIndex( unsortedIndex );
                                if( unsortedIndex < 0 )
                                    throw new IndexOutOfRangeException();
                            }
                            // The factor must be a boxed float; zero or negative factors are
                            // ignored rather than applied.
                            float factor = (float)parameters[1];
                            if( factor > 0 )
                                ScalePen( unsortedIndex, factor, ta );
                        }
                        break;
                    case "SYMBOL":
                        {
                            int unsortedIndex = (int)parameters[0];
                            if( unsortedIndex >= 0 )
                            {
                                unsortedIndex = _layer.GetUnsortedObjectIndex( unsortedIndex );
                                if( unsortedIndex < 0 )
                                    throw new IndexOutOfRangeException();
                            }
                            if( parameters.Length > 2 )
                                SetSymbol( unsortedIndex, (SymbolDescription)parameters[1], (SymbolDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetSymbol( unsortedIndex, (SymbolDescription)parameters[1], SymbolDescription.UpdateFlags.All, ta );
                        }
                        break;
                    case "SYMBOL_I":
                        {
                            if( parameters.Length > 2 )
                                SetSymbol( (int)parameters[0], (SymbolDescription)parameters[1], (SymbolDescription.UpdateFlags)parameters[2], ta );
                            else
                                SetSymbol( (int)parameters[0], (SymbolDescription)parameters[1], SymbolDescription.UpdateFlags.All, ta );
                        }
                        break;
                    case "SCALE_SYMBOL":
                        {
                            int unsortedIndex = (int)parameters[0];
                            if( unsortedIndex >= 0 )
                            {
                                unsortedIndex = _layer.GetUnsortedObjectIndex( unsortedIndex );
                                if( unsortedIndex < 0 )
                                    throw new IndexOutOfRangeException();
                            }
                            float factor = (float)parameters[1];
                            if( factor > 0 )
                                ScaleSymbol( unsortedIndex, factor, ta );
                        }
                        break;
                    case "TRANSPARENT":
                        {
                            // Setting the same value does nothing and fires no events; a change
                            // fires pre- and post-events around the memento and the assignment, so
                            // undo can restore the old flag.
                            bool t = (bool)parameters[0];
                            if( t == _transparent )
                                break;
                            EventHub.FireEvent( ta, this, EventHub.EventType.TransparentChanged, false );
                            ta.SaveObjectMemento( this );
                            _transparent = t;
                            EventHub.FireEvent( ta, this, EventHub.EventType.TransparentChanged, true );
                        }
                        break;
                    case "REFERENCE_FIXING_ACTIVE":
                        {
                            bool val = (bool)parameters[0];
                            // The flag is set outside undo and without events; while it is false,
                            // FixReferences leaves stale slots as they are.
                            _referenceFixingActive = val;
                        }
                        break;
                }
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Assigns several brushes across polygons so that neighbours differ where possible.
        /// Segmented layers use a greedy colouring over shared segments; other layers simply cycle
        /// through the brushes. Non-polygon layers and an empty brush array return at once.
        /// </summary>
        unsafe void SetMultibrush( BrushDescription[] brushes, bool allObjects, Transaction ta )
        {
            if( _layer.Type != LayerType.ltPolygonLayer )
                return;
            if( brushes.Length == 0 )
                return;

            // ensure correct space
            TestRealloc( brushes: true );

            // Stale slots are fixed first, so the key block is current and the indices written
            // below are accepted by KeyOkay.
            FixReferences( ta );

            // Each brush becomes a palette index once up front; the loops below write only these
            // indices. For example, 70 brushes yield 64 indices and the rest are ignored.
            int[] brushIndices = new int[Math.Min( brushes.Length, 64 )]; // max 64 possible values due to 64 bit data type that define which color is possible
            for( int i = 0; i < brushIndices.Length; ++i )
                brushIndices[i] = GetInternalIndex( brushes[i] );
            // The first brush becomes the last-used one, so objects added later start with it.
            UpdateLastBrush( brushIndices[0], ta );

            UserLayerView luv = null;
            if( !allObjects )
            {
                luv = (UserLayerView)_layer.CurrentUserView;
                // A selection covering everything is handled as the all-objects case, which saves
                // undo data for the whole block once instead of per object.
                if( luv.AreAllSelected() )
                    allObjects = true;
            }
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1 );

            if( allObjects )
            {
                range = new EventHub.ObjectRange(
                    0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
            }
            else
            {
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                        if( luv.IsSelected_Unsorted( i ) )
                            range = range.Extend( i, _layer.UnsortedIndexToSortedIndex_Impl( i ),
                                _layer.UnsortedIndexToKey_Impl( i ) );
            }

            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, false, range );

            // save undo data
            if( allObjects )
            {
                // For all objects the whole payload is saved once here; the selection path saves
                // each 4-byte entry just before writing it.
                long blockSize = _owner.Project.GetBlockSize( _brushRefOffset );
                ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ), blockSize - sizeof( RGX_BlockHeader ) );
            }

            // execute color structure transform
            if( _layer.Segmented )
            {
                // objectsPerBrushCount counts how many regions each brush got so far.
                // regionsByOptionCount buckets uncoloured regions by how many brushes they may
                // still take, from 0 up to the brush count.
                int[] objectsPerBrushCount = new int[brushIndices.Length];
                Dictionary<long, RegionMultibrushData> activeSegments = new Dictionary<long, RegionMultibrushData>();
                var regionsByOptionCount = new List<RegionMultibrushData>[brushIndices.Length + 1];
                for( int i = 0; i < regionsByOptionCount.Length; ++i )
                    regionsByOptionCount[i] = new List<RegionMultibrushData>();
                // The mask sets the lowest n bits, one per allowed brush. For example, 3 brushes
                // give binary 111, and 64 brushes shift by 0 and set all bits.
                ulong options = ulong.MaxValue >> (64 - brushIndices.Length);
                int optionCount = brushIndices.Length;
                int regionCount = 0;

                // first make a pass over all objects to determine the neighbour colors of each object
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !allObjects && !luv.IsSelected_Unsorted( i ) )
                        continue;
                    ++regionCount;

                    var regionData = new RegionMultibrushData();
                    regionData.Index = i;
                    regionData.Neighbours = new List<RegionMultibrushData>();
                    regionData.OptionCount = optionCount;
                    regionData.Options = options;
                    // Two regions count as neighbours when they reference the same segment offset.
                    // The first region to reach an offset stores itself, and the second removes
                    // the entry and links both ways. An offset seen within a single region is not
                    // counted, and duplicate links are skipped.
                    SGO_SegmentDescription[][] segCoords = _layer.GetSegmentedObjectCoords( i );
                    foreach( SGO_SegmentDescription[] p in segCoords )
                    {
                        foreach( SGO_SegmentDescription sd in p )
                        {
                            if( activeSegments.ContainsKey( sd.Offset ) )
                            {
                                var otherRegion = activeSegments[sd.Offset];
                                activeSegments.Remove( sd.Offset );
                                if( otherRegion != regionData && !regionData.Neighbours.Contains( otherRegion ) )
                                {
                                    regionData.Neighbours.Add( otherRegion );
                                    otherRegion.Neighbours.Add( regionData );
                                }
                            }
                            else
                                activeSegments[sd.Offset] = regionData;
                        }
                    }
                    // Every region starts with all options, so all of them enter the top bucket.
                    regionsByOptionCount[optionCount].Add( regionData );
                }
                activeSegments.Clear(); // not needed anymore
                // The starting bucket is sorted by ascending neighbour count, with higher indices
                // first on ties. Regions are taken from the end, so the region with the most
                // neighbours, and among those the lowest index, is coloured first.
                regionsByOptionCount[optionCount].Sort( new RMDComparer() ); // sort ascending by neighbour count

                // for further progress reports
                int objectCount = regionsByOptionCount[optionCount].Count;
                Progress progress = null;
                EventProgressParam epp = null;
                // A cancellable progress report is created only for 1000 or more regions;
                // FireReset in finally ends it on every exit, including cancellation.
                if( objectCount >= 1000 )
                {
                    progress = new Progress( "Progress_Multibrush", 0, objectCount, 0, true );
                    epp = _owner.Project.Backend.CreateProgress( progress );
                    epp.FireStart();
                }

                // first loop: always color a region with the fewest remaining options
                try
                {
                    // regionCount counts uncoloured regions. The loop runs while some remain
                    // outside bucket 0; regions left with no allowed brush are handled by the
                    // second loop.
                    while( regionCount > regionsByOptionCount[0].Count )
                    {
                        if( epp != null )
                        {
                            epp.FireStep( objectCount - regionCount );
                            if( epp.Cancelled )
                                throw new TransactionCancelledException();
                        }

                        // optimization: only test options with the current option count
                        while( regionsByOptionCount[optionCount].Count == 0 )
                            ++optionCount;
                        // Taking the last element of the bucket with the fewest remaining options
                        // colours the most constrained region next.
                        RegionMultibrushData regionData = regionsByOptionCount[optionCount][regionsByOptionCount[optionCount].Count - 1];
                        regionsByOptionCount[optionCount].RemoveAt( regionsByOptionCount[optionCount].Count - 1 );
                        --regionCount;

                        // find lowest colored option
                        int optionIndex = -1;
                        // Among the region's allowed brushes the one used least so far wins, and
                        // ties go to the lower index because the comparison is strict. For
                        // example, counts [3,1,1] with all allowed pick brush 1.
                        for( int i = 0; i < brushIndices.Length; ++i )
                        {
                            if( ( regionData.Options & ((ulong)1 << i) ) != 0 )
                            {
                                if( optionIndex < 0 || objectsPerBrushCount[optionIndex] > objectsPerBrushCount[i] )
                                    optionIndex = i;
                            }
                        }

                        // write color & update data
                        if( !allObjects ) // else already stored
                            ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * regionData.Index, 4 );
                        _owner.Project.WriteInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * regionData.Index, brushIndices[optionIndex], Owner.Key );
                        ++objectsPerBrushCount[optionIndex];

                        // Each neighbour drops its link to the coloured region. If the chosen
                        // brush was still allowed for it, that bit is cleared and the neighbour
                        // moves down one bucket. optionCount follows it when lower but above 0, so
                        // the next pick comes from the tightest non-empty bucket.
                        foreach( RegionMultibrushData neigh in regionData.Neighbours )
                        {
                            neigh.Neighbours.Remove( regionData );
                            if( ( neigh.Options & ((ulong)1 << optionIndex) ) != 0 )
                            {
                                --neigh.OptionCount;
                                neigh.Options &= ~((ulong)1 << optionIndex);
                                regionsByOptionCount[neigh.OptionCount + 1].Remove( neigh );
                                regionsByOptionCount[neigh.OptionCount].Add( neigh );
                                if( neigh.OptionCount < optionCount && neigh.OptionCount > 0 )
                                    optionCount = neigh.OptionCount;
                            }
                        }
                    }
                    // second loop: regions without any remaining option
                    foreach( RegionMultibrushData regionData in regionsByOptionCount[0] )
                    {
                        if( epp != null )
                        {
                            epp.FireStep( objectCount - regionCount );
                            --regionCount;
                            if( epp.Cancelled )
                                throw new TransactionCancelledException();
                        }

                        // find lowest colored option
                        int optionIndex = -1;
                        for( int i = 0; i < brushIndices.Length; ++i )
                        {
                            if( optionIndex < 0 || objectsPerBrushCount[optionIndex] > objectsPerBrushCount[i] )
                                optionIndex = i;
                        }

                        // write color & update data
                        if( !allObjects ) // else already stored
                            ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * regionData.Index, 4 );
                        _owner.Project.WriteInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * regionData.Index, brushIndices[optionIndex], Owner.Key );
                        ++objectsPerBrushCount[optionIndex];
                    }
                }
                finally
                {
                    if( epp != null )
                        epp.FireReset();
                }
            }
            else
            {
                // non segmented: no neighbour information, do a simple sweep through objects
                int optionIndex = 0;
                for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                {
                    if( _layer.IsDeletedOrGrouped_Impl( i ) )
                        continue;
                    if( !allObjects && !luv.IsSelected_Unsorted( i ) )
                        continue;
                    if( !allObjects ) // else already stored
                        ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 4 );
                    _owner.Project.WriteInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, brushIndices[optionIndex], Owner.Key );
                    ++optionIndex;
                    if( optionIndex >= brushIndices.Length )
                        optionIndex = 0;
                }
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, true, range );
        }

        /// <summary>
        /// Colouring state for one region: its unsorted index, the bitmask of brushes it may still
        /// take with that mask's bit count, and its links to adjacent regions.
        /// </summary>
        private class RegionMultibrushData
        {
            public int Index;
            public int OptionCount;
            public ulong Options;
            public List<RegionMultibrushData> Neighbours;
        }

        /// <summary>
        /// Orders regions by ascending neighbour count, breaking ties by descending index.
        /// </summary>
        private class RMDComparer : IComparer<RegionMultibrushData>
        {
            public int Compare( RegionMultibrushData x, RegionMultibrushData y )
            {
                if( x.Neighbours.Count != y.Neighbours.Count )
                    return x.Neighbours.Count.CompareTo( y.Neighbours.Count );
                return -x.Index.CompareTo( y.Index );
            }
        }
        #endregion

        #region Reallocation of blocks
        /// <summary>
        /// Thread-synchronised entry point that runs the growth check and, for XML-stored owners,
        /// writes any moved block offsets back to the stored element. The force flags create
        /// missing blocks for the kinds about to be edited.
        /// </summary>
        private void TestRealloc( bool brushes = false, bool pens = false, bool symbols = false )
        {
            // thread safety
            ThreadSync.Enter( this );
            try
            {
                Dictionary<string, long> updates = new Dictionary<string, long>();
                TestRealloc( brushes, pens, symbols, updates );

                if( updates.Count > 0 && _writeBackInternalOffset >= 0 && _owner.StoredInXml )
                {
                    _owner.Project.UpdateXmlOffsets( _owner.DataOffset, _owner.Key, updates );
                }
            }
            finally
            {
                // thread safety
                ThreadSync.Exit( this );
            }

        }
        /// <summary>
        /// If the brush, symbol, pen ref blocks or the key block are too small for all objects,
        /// allocates new, larger blocks and updates the file and internal structures.
        /// </summary>
        public override void TestRealloc( Dictionary<string, long> updates )
        {
            // Delegates to the parameterless overload, which collects and applies XML offset
            // updates itself.
            TestRealloc();
        }

        /// <summary>
        /// Grows each existing block that is too small for the hinted object count, and creates
        /// missing blocks when forced. New key entries get the layer's keys and new reference
        /// entries get 0. Moved offsets go into updates as XPath entries, or are written into the
        /// binary renderer record when the owner is not XML-stored.
        /// </summary>
        private unsafe void TestRealloc( bool forceBrush, bool forcePen, bool forceSymbol, Dictionary<string, long> updates )
        {
            // thread safety
            ThreadSync.Enter( this );
            try
            {
                // determine current memory requirements
                long currentMemoryRequirements = sizeof( RGX_BlockHeader ) + 4 * (long)_layer.ObjectCountHint;
                // what will we need
                long futureMemoryRequirements = 4 * (long)_layer.ObjectCountHint + 1024;
                // reallocate.. if necessary

                Project proj = (Project)_owner.Project;
                bool changed = false;
                if( _keyBlockOffset >= 0 )
                {
                    long keyBlockSize = proj.GetBlockSize( _keyBlockOffset );
                    if( keyBlockSize < currentMemoryRequirements )
                    {
                        _keyBlockOffset = proj.ReallocateBlock( _keyBlockOffset, futureMemoryRequirements, copyContents: true );
                        // Only entries beyond the old end are filled; for example, growing a block
                        // from header plus 400 to 5024 bytes keeps entries 0 to 99 and initialises
                        // the rest.
                        int oldEntryCount = (int)((keyBlockSize - sizeof( RGX_BlockHeader )) / 4);
                        int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                        _layer.ReadLock();
                        for( int i = oldEntryCount; i < futureEntryCount; ++i )
                            _owner.Project.WriteInt( _keyBlockOffset, sizeof( RGX_BlockHeader ) + 4 * i, _layer.UnsortedIndexToKey_Impl( i ), Owner.Key );
                        changed = true;
                        if( _writeBackInternalOffset >= 0 )
                            updates[XmlTools.CreateDataBlockXPath( this, "objectKeys" )] = _keyBlockOffset;
                    }
                }
                else if( forceBrush || forcePen || forceSymbol )
                {
                    // A key block is created whenever any reference block is forced, since
                    // reference entries are only trusted when their slot key matches.
                    _keyBlockOffset = proj.AllocateBlock( Tools.GetIntKey( Owner.Key ), futureMemoryRequirements );
                    _layer.ReadLock();
                    int oldEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                    for( int i = 0; i < oldEntryCount; ++i )
                        _owner.Project.WriteInt( _keyBlockOffset, sizeof( RGX_BlockHeader ) + 4 * i, _layer.UnsortedIndexToKey_Impl( i ), Owner.Key );
                    changed = true;
                    if( _writeBackInternalOffset >= 0 )
                        updates[XmlTools.CreateDataBlockXPath( this, "objectKeys" )] = _keyBlockOffset;
                }
                if( _brushRefOffset >= 0 )
                {
                    long brushBlockSize = proj.GetBlockSize( _brushRefOffset );
                    if( brushBlockSize < currentMemoryRequirements )
                    {
                        _brushRefOffset = proj.ReallocateBlock( _brushRefOffset, futureMemoryRequirements, copyContents: true );
                        int oldEntryCount = (int)((brushBlockSize - sizeof( RGX_BlockHeader )) / 4);
                        int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                        for( int i = oldEntryCount; i < futureEntryCount; ++i )
                            _owner.Project.WriteInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                        changed = true;
                        if( _writeBackInternalOffset >= 0 )
                            updates[XmlTools.CreateDataBlockXPath( this, "brushes" )] = _brushRefOffset;
                    }
                }
                else if( forceBrush )
                {
                    // A forced brush block starts with every entry 0, which points each object at
                    // the first palette entry.
                    _brushRefOffset = proj.AllocateBlock( Tools.GetIntKey( Owner.Key ), futureMemoryRequirements );
                    _layer.ReadLock();
                    int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                    for( int i = 0; i < futureEntryCount; ++i )
                        _owner.Project.WriteInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                    changed = true;
                    if( _writeBackInternalOffset >= 0 )
                        updates[XmlTools.CreateDataBlockXPath( this, "brushes" )] = _brushRefOffset;
                }
                if( _penRefOffset >= 0 )
                {
                    long penBlockSize = proj.GetBlockSize( _penRefOffset );
                    if( penBlockSize < currentMemoryRequirements )
                    {
                        _penRefOffset = proj.ReallocateBlock( _penRefOffset, futureMemoryRequirements, copyContents: true );
                        int oldEntryCount = (int)((penBlockSize - sizeof( RGX_BlockHeader )) / 4);
                        int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                        for( int i = oldEntryCount; i < futureEntryCount; ++i )
                            _owner.Project.WriteInt( _penRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                        changed = true;
                        if( _writeBackInternalOffset >= 0 )
                            updates[XmlTools.CreateDataBlockXPath( this, "pens" )] = _penRefOffset;
                    }
                }
                else if( forcePen )
                {
                    _penRefOffset = proj.AllocateBlock( Tools.GetIntKey( Owner.Key ), futureMemoryRequirements );
                    _layer.ReadLock();
                    int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                    for( int i = 0; i < futureEntryCount; ++i )
                        _owner.Project.WriteInt( _penRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                    changed = true;
                    if( _writeBackInternalOffset >= 0 )
                        updates[XmlTools.CreateDataBlockXPath( this, "pens" )] = _penRefOffset;
                }
                if( _symbolRefOffset >= 0 )
                {
                    long symbolBlockSize = proj.GetBlockSize( _symbolRefOffset );
                    if( symbolBlockSize < currentMemoryRequirements )
                    {
                        _symbolRefOffset = proj.ReallocateBlock( _symbolRefOffset, futureMemoryRequirements, copyContents: true );
                        int oldEntryCount = (int)((symbolBlockSize - sizeof( RGX_BlockHeader )) / 4);
                        int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                        for( int i = oldEntryCount; i < futureEntryCount; ++i )
                            _owner.Project.WriteInt( _symbolRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                        changed = true;
                        if( _writeBackInternalOffset >= 0 )
                            updates[XmlTools.CreateDataBlockXPath( this, "symbols" )] = _symbolRefOffset;
                    }
                }
                else if( forceSymbol )
                {
                    _symbolRefOffset = proj.AllocateBlock( Tools.GetIntKey( Owner.Key ), futureMemoryRequirements );
                    _layer.ReadLock();
                    int futureEntryCount = (int)((futureMemoryRequirements - sizeof( RGX_BlockHeader )) / 4);
                    for( int i = 0; i < futureEntryCount; ++i )
                        _owner.Project.WriteInt( _symbolRefOffset, sizeof( RGX_BlockHeader ) + 4 * i, 0, Owner.Key );
                    changed = true;
                    if( _writeBackInternalOffset >= 0 )
                        updates[XmlTools.CreateDataBlockXPath( this, "symbols" )] = _symbolRefOffset;
                }
                // Binary-stored renderers keep their block offsets in the renderer record, so
                // after any move that record is read, patched with all four current offsets,
                // written and saved.
                if( changed && _writeBackInternalOffset >= 0 && !_owner.StoredInXml )
                {
                    // update internal offsets
                    long rendererOffset = _owner.DataOffset;
                    RGX_IndividualRenderer data = new RGX_IndividualRenderer();
                    proj.ReadTo( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), Owner.Key );
                    data.BrushRefBlockOffset = _brushRefOffset;
                    data.PenRefBlockOffset = _penRefOffset;
                    data.SymbolRefBlockOffset = _symbolRefOffset;
                    data.KeyBlockOffset = _keyBlockOffset;
                    proj.WriteFrom( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), Owner.Key );
                    proj.Save( rendererOffset, _writeBackInternalOffset, sizeof( RGX_IndividualRenderer ), Owner.Key );
                }
            }
            finally
            {
                // end of critical section for thread safety
                ThreadSync.Exit( this );
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Without a skin the base palette is used. With one, the first brush is replaced by the
        /// skin's brush for the layer's LayerKey metadata, unless fills and borders are both
        /// invisible, in which case the base palette is returned. The returned array is a copy, so
        /// the override never changes _brushes.
        /// </summary>
        protected override IList<BrushDescription> GetBrushes( MapItem skinItem, float effectiveScale )
        {
            if( skinItem == null || skinItem.Skin == null )
                return base.GetBrushes( skinItem, effectiveScale );

            // only ever overriding one (the single) brush
            bool transpFields = _transparent;
            // Fills count as transparent when the renderer is transparent or its only brush has no
            // visible foreground and is solid.
            if( !transpFields )
                if( _brushes.Count == 1 )
                    if( _brushes[0].Foreground.A == 0 )
                        transpFields = _brushes[0].Type == BrushType.Solid;
            // Borders count as invisible only when there is exactly one pen and it reports itself
            // invisible.
            bool transpBorders = _pens.Count == 1 ? _pens[0].IsInvisible : false;

            if( transpFields && transpBorders )
                return base.GetBrushes( skinItem, effectiveScale );

            BrushDescription[] bds = new BrushDescription[_brushes.Count];
            _brushes.CopyTo( bds );

            // The skin override applies only to layers carrying LayerKey metadata, and only to
            // palette index 0.
            if( _layer.Metadata.ContainsKey( "LayerKey" ) )
            {
                BrushDescription? brush = skinItem.GetSkin().GetBrush( _layer.Metadata["LayerKey"], effectiveScale );
                if( brush != null )
                    bds[0] = brush.Value;
            }
            return bds;
        }

        /// <summary>
        /// Initializes the brushes and returns false if nothing is possible to be drawn (no other brushes)
        /// </summary>
        protected override bool InitBrushes( DrawManager dm )
        {
            // ensure correct space
            TestRealloc();
            // A transparent renderer sets up zero brushes and returns false, telling the caller
            // there are no fills to draw.
            if( _transparent )
            {
                dm.InitBrushes( 0 );
                return false;
            }
            return base.InitBrushes( dm );
        }

        /// <summary>
        /// Transparent silhouette fills: every brush slot gets a brush with a transparent
        /// foreground.
        /// </summary>
        private void InitBrushes_Transparent( DrawManager dm )
        {
            InitBrushes_Silhouette( dm, Color.Transparent );
        }

        /// <summary>
        /// The brush count is taken from the skin-aware palette so every stored index still
        /// addresses a set-up slot, but each slot gets the same default brush recoloured to the
        /// silhouette colour.
        /// </summary>
        private void InitBrushes_Silhouette( DrawManager dm, Color color )
        {
            IList<BrushDescription> bds = GetBrushes( dm.SkinItem as MapItem, Map.CalcScale( dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer ) );
            dm.InitBrushes( bds.Count );
            BrushDescription newBD = BrushDescription.CreateDefault();
            newBD.Foreground = color;
            for( int i = 0; i < bds.Count; ++i )
                dm.SetupBrush( i, newBD );
        }

        /// <summary>
        /// Pen counterpart of GetBrushes. The same fill and border transparency test decides
        /// whether the skin's pen replaces the first palette entry, and the result is a copy of
        /// _pens.
        /// </summary>
        protected override IList<PenDescription> GetPens( MapItem skinItem, float effectiveScale )
        {
            if( skinItem == null || skinItem.Skin == null )
                return base.GetPens( skinItem, effectiveScale );

            // only ever overriding one (the single) brush
            bool transpFields = _transparent;
            if( !transpFields )
                if( _brushes.Count == 1 )
                    if( _brushes[0].Foreground.A == 0 )
                        transpFields = _brushes[0].Type == BrushType.Solid;
            bool transpBorders = _pens.Count == 1 ? _pens[0].IsInvisible : false;

            if( transpFields && transpBorders )
                return base.GetPens( skinItem, effectiveScale );

            PenDescription[] pds = new PenDescription[_pens.Count];
            _pens.CopyTo( pds );

            if( _layer.Metadata.ContainsKey( "LayerKey" ) )
            {
                PenDescription? pen = skinItem.GetSkin().GetPen( _layer.Metadata["LayerKey"], effectiveScale );
                if( pen != null )
                    pds[0] = pen.Value;
            }

            return pds;
        }

        /// <summary>
        /// Every pen slot gets the default pen with its first part recoloured; the count matches
        /// the skin-aware palette so stored indices stay valid.
        /// </summary>
        private void InitPens_Silhouette( DrawManager dm, Color color )
        {
            IList<PenDescription> pds = GetPens( dm.SkinItem as MapItem, Map.CalcScale( dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer ) );
            dm.InitPens( pds.Count );
            PenDescription newPD = PenDescription.CreateDefault();
            newPD.Parts[0].Foreground = color;
            for( int i = 0; i < pds.Count; ++i )
                dm.SetupPen( i, newPD );
        }

        /// <summary>
        /// Symbol counterpart of GetBrushes without the transparency test; skin lookups are cached
        /// per skin name and scale in _cachedSkinSymbols.
        /// </summary>
        internal override IList<SymbolDescription> GetSymbols( MapItem skinItem, float effectiveScale )
        {
            if( skinItem == null || skinItem.Skin == null )
                return base.GetSymbols( skinItem, effectiveScale );

            SymbolDescription[] sds = new SymbolDescription[_symbols.Count];
            _symbols.CopyTo( sds );

            if( _layer.Metadata.ContainsKey( "LayerKey" ) )
            {
                SymbolDescription? sm = null;
                string key = skinItem.Skin;
                // A cached entry may be null, meaning the skin has no symbol at that scale; the
                // palette is then returned unchanged.
                if( _cachedSkinSymbols.ContainsKey( key ) && _cachedSkinSymbols[key].ContainsKey( effectiveScale ) )
                    sm = _cachedSkinSymbols[key][effectiveScale]; // only a null symbol allowed here
                else
                {
                    sm = skinItem.GetSkin().GetSymbol( _layer.Metadata["LayerKey"], effectiveScale );
                    if( !_cachedSkinSymbols.ContainsKey( key ) )
                        _cachedSkinSymbols[key] = new Dictionary<float, SymbolDescription?>();
                    // Each skin keeps at most about ten scales. For example, a lookup that finds
                    // eleven cached scales clears them all before storing the new one.
                    if( _cachedSkinSymbols[key].Count > 10 )
                        _cachedSkinSymbols[key].Clear();
                    _cachedSkinSymbols[key][effectiveScale] = sm;
                }
                if( sm != null )
                    sds[0] = sm.Value;
            }
            return sds;
        }

        /// <summary>
        /// Every symbol slot gets a default symbol in the silhouette colour at size 1 fixed in
        /// pixels, so point silhouettes ignore the palette's sizes.
        /// </summary>
        private void InitSymbols_Silhouette( DrawManager dm, Color color )
        {
            IList<SymbolDescription> sds = GetSymbols( dm.SkinItem as MapItem, Map.CalcScale( dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer ) );
            dm.InitSymbols( sds.Count );
            SymbolDescription newSD = SymbolDescription.CreateDefault();
            newSD.Color = color;
            newSD.Size = 1;
            newSD.Fixation = SizeFixationType.Pixel;
            for( int i = 0; i < sds.Count; ++i )
                dm.SetupSymbol( i, newSD, _owner.Project );
        }

        /// <summary>
        /// Draws an individual renderer (color).
        /// </summary>
        /// <param name="geoBox">Geographic region in geo units</param>
        /// <param name="drawManager">draw manager to use to draw</param>
        /// <param name="dmBuffer">if layer is buffered, a drawmanager with a larger safe area</param>
        /// <param name="safeGeoDistance">if buffered, amount of buffered area in each cardinal direction</param>
        /// <param name="sortedIndices">sorted indices to sort into, null if no sorting is required</param>
        public override void Draw( BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices )
        {
            // Only polygon layers take the transparent path; other layer types ignore the flag and
            // draw normally.
            if( _transparent && _layer.Type == LayerType.ltPolygonLayer )
            {
                DrawTransparent( geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices );
                return;
            }
            base.Draw( geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices );
        }

        /// <summary>
        /// Draws polygon outlines with normal pens over transparent fills, choosing the segmented
        /// or plain polygon routine by layer storage. Any non-polygon layer falls back to Draw.
        /// </summary>
        public void DrawTransparent( BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices )
        {
            if( _layer.Type != LayerType.ltPolygonLayer )
            {
                Draw( geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices );
                return;
            }

            BeginDraw();

            InitBrushes_Transparent( drawManager );
            int customOffset = InitPens( drawManager );

            if( _layer.Segmented )
                DrawSegmentedPolygons( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, false, customOffset, sortedIndices );
            else
                DrawPolygons( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, false, customOffset, sortedIndices );
        }

        /// <summary>
        /// Draws every object of the layer over a whole-earth box in one fill colour and one line
        /// colour, using the silhouette set-ups per layer type. Other layer types draw nothing
        /// after BeginDraw.
        /// </summary>
        public void DrawSilhouette( DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, Color color, Color lineColor )
        {
            BeginDraw();
            BoundingBox geoBox = BoundingBox.CreateWholeEarth();
            switch( _layer.Type )
            {
                case LayerType.ltPolygonLayer:
                    InitBrushes_Silhouette( drawManager, color );
                    InitPens_Silhouette( drawManager, lineColor );
                    if( _layer.Segmented )
                        DrawSegmentedPolygons( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, true, 1, null );
                    else
                        DrawPolygons( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, true, 1, null );
                    break;
                case LayerType.ltLineLayer:
                    InitPens_Silhouette( drawManager, lineColor );
                    DrawLines( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, 1, null );
                    break;
                case LayerType.ltPointLayer:
                    InitSymbols_Silhouette( drawManager, color );
                    DrawPoints( _layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, safeGeoDistance, true, null );
                    break;
            }
        }

        /// <summary>
        /// Initializes the pens.
        /// </summary>
        /// <param name="dm">Draw manager to initialize.</param>
        public override int InitPens( DrawManager dm )
        {
            // ensure correct space
            TestRealloc();
            return base.InitPens( dm );
        }

        internal int PenCount { get { return _pens.Count; } }

        /// <summary>
        /// Initializes the symbols.
        /// </summary>
        /// <param name="dm">Draw manager to initialize.</param>
        protected override void InitSymbols( DrawManager dm )
        {
            // ensure correct space
            TestRealloc();
            base.InitSymbols( dm );
        }

        internal int SymbolCount { get { return _symbols.Count; } }
        #endregion

        #region GetId
        /// <summary>
        /// True only when the key block exists, the index lies within the physical object count,
        /// and the slot's stored key equals the layer's current key. The GetXIndex methods use it
        /// to decide whether a stored palette index can be trusted.
        /// </summary>
        unsafe bool KeyOkay( int objectIndex )
        {
            if( _keyBlockOffset < 0 )
                return false;

            if( objectIndex < 0 || objectIndex >= _layer.PhysicalObjectCount_Impl )
                return false;

            // Growing before the read keeps slots added since the last resize inside the block.
            TestRealloc();

            return _owner.Project.ReadInt( _keyBlockOffset, sizeof( RGX_BlockHeader ) + 4 * (long)objectIndex, Owner.Key ) ==
                _layer.UnsortedIndexToKey_Impl( objectIndex ); ;
        }

        /// <summary>
        /// Gets the symbol id for the specified object.
        /// </summary>
        /// <param name="objectIndex">Object index.</param>
        /// <returns>Symbol id.</returns>
        internal override unsafe int GetSymbolIndex( int objectIndex )
        {
            // A palette of at most one symbol answers 0 without touching the block, which lets
            // DestroyUnnecessaryBlocks drop the block. A stale or out-of-range slot yields the
            // last-used symbol.
            if( _symbols.Count <= 1 )
                return 0;
            if( !KeyOkay( objectIndex ) )
                return _lastSymbolUsed;
            return _owner.Project.ReadInt( _symbolRefOffset, sizeof( RGX_BlockHeader ) + 4 * objectIndex, Owner.Key );
        }

        /// <summary>
        /// Gets the brush id for the specified object.
        /// </summary>
        /// <param name="objectIndex">Object index.</param>
        /// <returns>Brush id.</returns>
        protected override unsafe int GetBrushIndex( int objectIndex )
        {
            // Single-entry palettes skip the block read, and an untrusted slot falls back to the
            // last-used brush rather than a possibly foreign index.
            if( _brushes.Count <= 1 )
                return 0;
            if( !KeyOkay( objectIndex ) )
                return _lastBrushUsed;
            return _owner.Project.ReadInt( _brushRefOffset, sizeof( RGX_BlockHeader ) + 4 * objectIndex, Owner.Key );
        }

        /// <summary>
        /// Gets the pen id for the specified object.
        /// </summary>
        /// <param name="objectIndex">Object index.</param>
        /// <returns>Pen id.</returns>
        public override unsafe int GetPenIndex( int objectIndex )
        {
            // Pens follow the same rule: at most one entry answers 0, an untrusted slot answers
            // the last-used pen, anything else reads the stored index.
            if( _pens.Count <= 1 )
                return 0;
            if( !KeyOkay( objectIndex ) )
                return _lastPenUsed;
            return _owner.Project.ReadInt( _penRefOffset, sizeof( RGX_BlockHeader ) + 4 * objectIndex, Owner.Key );
        }
        #endregion

        #region IO
        /// <summary>
        /// Gets the needed buffer size to save the data of this object
        /// to Save().
        /// </summary>
        public override unsafe int GetDataSize( object exportHints )
        {
            // Size is the fixed renderer record plus one record per palette entry. For example,
            // with export hints listing 2 used brushes out of 5, only 2 brush records are counted,
            // matching what SaveData writes.
            int size = sizeof( RGX_IndividualRenderer );
            if( exportHints != null )
            {
                // export rewrites most IDs
                ExportHints hint = (ExportHints)exportHints;
                size += hint.usedBrushes.Count * sizeof( RGX_BrushDescription );
                size += hint.usedPens.Count * sizeof( RGX_PenDescription );
                size += hint.usedSymbols.Count * sizeof( RGX_SymbolDescription );
            }
            else
            {
                size += _brushes.Count * sizeof( RGX_BrushDescription );
                size += _pens.Count * sizeof( RGX_PenDescription );
                size += _symbols.Count * sizeof( RGX_SymbolDescription );
            }
            return size;
        }

        /// <summary>
        /// Called by GetData to copy actual data to a BinaryWriter.
        /// </summary>
        public override void SaveData( BinaryWriter bw, bool saveBlocks, object exportHints )
        {
            // Export hints restrict the written palettes to used entries and renumber the
            // last-used indices to match the compacted order.
            ExportHints hint = (ExportHints)exportHints;

            // header
            RGX_IndividualRenderer data = new RGX_IndividualRenderer();
            data.Transparent = (byte)(_transparent ? 1 : 0);
            data.BrushCount = hint == null ? _brushes.Count : hint.usedBrushes.Count;
            data.BrushRefBlockOffset = _brushRefOffset;
            data.PenCount = hint == null ? _pens.Count : hint.usedPens.Count;
            data.PenRefBlockOffset = _penRefOffset;
            data.SymbolCount = hint == null ? _symbols.Count : hint.usedSymbols.Count;
            data.SymbolRefBlockOffset = _symbolRefOffset;
            data.KeyBlockOffset = _keyBlockOffset;
            // Out-of-range last-used indices are written as 0, so a reloaded renderer always
            // starts from a valid entry.
            if( _lastBrushUsed >= 0 && _lastBrushUsed < _brushes.Count )
                data.LastBrushUsed = _lastBrushUsed;
            else
                data.LastBrushUsed = 0;
            if( _lastPenUsed >= 0 && _lastPenUsed < _pens.Count )
                data.LastPenUsed = _lastPenUsed;
            else
                data.LastPenUsed = 0;
            if( _lastSymbolUsed >= 0 && _lastSymbolUsed < _symbols.Count )
                data.LastSymbolUsed = _lastSymbolUsed;
            else
                data.LastSymbolUsed = 0;

            // Each unused index at or below the last-used one shifts it down by one. For example,
            // with used brushes {0, 2} and last-used 2, only index 1 is unused, so the stored
            // value becomes 1, brush 2's position after compaction.
            if( hint != null )
            {
                if( _layer.Type == LayerType.ltPolygonLayer )
                {
                    for( int i = _lastBrushUsed; i >= 0; --i )
                    {
                        if( !hint.usedBrushes.ContainsKey( i ) )
                            data.LastBrushUsed--;
                    }
                }
                if( _layer.Type != LayerType.ltPointLayer )
                {
                    for( int i = _lastPenUsed; i >= 0; --i )
                    {
                        if( !hint.usedPens.ContainsKey( i ) )
                            data.LastPenUsed--;
                    }
                }
                else
                {
                    for( int i = _lastSymbolUsed; i >= 0; --i )
                    {
                        if( !hint.usedSymbols.ContainsKey( i ) )
                            data.LastSymbolUsed--;
                    }
                }
            }

            // The record goes first, followed by brushes, pens and symbols in that order, which is
            // the order LoadData reads them back.
            data.WriteTo( bw );

            // brushes
            for( int i = 0; i < _brushes.Count; ++i )
            {
                // Skipping unused entries here must match the counts written into the record, or
                // the reader goes out of step.
                if( hint != null && !hint.usedBrushes.ContainsKey( i ) )
                    continue;
                BrushDescription bd = _brushes[i];
                RGX_BrushDescription rbd = new RGX_BrushDescription( bd );
                rbd.WriteTo( bw );
            }

            // pens
            for( int i = 0; i < _pens.Count; ++i )
            {
                if( hint != null && !hint.usedPens.ContainsKey( i ) )
                    continue;
                PenDescription bd = _pens[i];
                RGX_PenDescription rbd = new RGX_PenDescription( bd );
                rbd.WriteTo( bw );
            }

            // symbols
            for( int i = 0; i < _symbols.Count; ++i )
            {
                if( hint != null && !hint.usedSymbols.ContainsKey( i ) )
                    continue;
                SymbolDescription sd = _symbols[i];
                RGX_SymbolDescription rsd = new RGX_SymbolDescription( sd, Owner.Project );
                rsd.WriteTo( bw );
            }

            // blocks
            if( saveBlocks )
            {
                if( _keyBlockOffset >= 0 )
                    _owner.Project.Save( _keyBlockOffset, Owner.Key );
                if( _brushRefOffset >= 0 )
                    _owner.Project.Save( _brushRefOffset, Owner.Key );
                if( _penRefOffset >= 0 )
                    _owner.Project.Save( _penRefOffset, Owner.Key );
                if( _symbolRefOffset >= 0 )
                    _owner.Project.Save( _symbolRefOffset, Owner.Key );
            }
        }
        #endregion

        #region Memento, undo&redo
        /// <summary>
        /// implementation class for saving object states for undo/redo
        /// </summary>
        private class Memento : IMemento
        {
            // members
            public BrushDescription[] Brushes;
            public PenDescription[] Pens;
            public SymbolDescription[] Symbols;
            public bool Transparent;
            public int LastBrushUsed;
            public int LastPenUsed;
            public int LastSymbolUsed;
            // do not save reference fixing, external state

            public int MemorySize
            {
                get
                {
                    // Reports an estimated byte size built from fixed per-entry amounts for each
                    // palette array plus a constant for the scalar fields.
                    int size = 7 * sizeof( int );
                    if( Brushes != null )
                        size += Brushes.Length * 20;
                    if( Pens != null )
                        size += Pens.Length * 96;
                    if( Symbols != null )
                        size += Symbols.Length * 176;
                    return size;
                }
            }
        }

        /// <summary>
        /// Creates an object containing a snapshot of the state of the object.
        /// </summary>
        /// <returns>memento object</returns>
        public override IMemento CreateMemento()
        {
            // Captures palettes and scalar state only; block contents are captured separately
            // through SaveRawUndoData, and the reference-fixing flag is left out.
            IndividualRenderer.Memento result = new Memento();
            result.Brushes = _brushes.ToArray();
            result.Pens = _pens.ToArray();
            // Pens are cloned so later in-place edits of pen parts cannot change the snapshot.
            for( int i = 0; i < result.Pens.Length; ++i )
                result.Pens[i] = result.Pens[i].Clone();
            result.Symbols = _symbols.ToArray();
            result.Transparent = _transparent;
            result.LastBrushUsed = _lastBrushUsed;
            result.LastPenUsed = _lastPenUsed;
            result.LastSymbolUsed = _lastSymbolUsed;
            return result;
        }

        /// <summary>
        /// Restores the object to a previously saved state
        /// </summary>
        /// <param name="memento">memento object to restore to</param>
        public override void RestoreState( IMemento memento )
        {
            // Restores palettes and last-used indices from the snapshot; the lists are rebuilt
            // from the arrays, so later edits do not change the stored memento arrays.
            Memento mi = (Memento)memento;
            _brushes = new List<BrushDescription>( mi.Brushes );
            _pens = new List<PenDescription>( mi.Pens );
            _symbols = new List<SymbolDescription>( mi.Symbols );
            _transparent = mi.Transparent;
            _lastBrushUsed = mi.LastBrushUsed;
            _lastPenUsed = mi.LastPenUsed;
            _lastSymbolUsed = mi.LastSymbolUsed;
        }
        #endregion

        #region Undo/Redo Memory Management
        /// <summary>
        /// Returns the offset in the project file of the datablock with the
        /// specified blocking code. Block codes are the ones given to
        /// ta.SaveRawUndoData to save raw data in the undo buffer.
        /// </summary>
        /// <param name="blockCode"></param>
        /// <returns></returns>
        public override long GetBaseOffset( int blockCode )
        {
            // Undo records store a block code, not an offset, and this switch returns each block's
            // current offset, so records still apply after TestRealloc has moved a block. Any
            // other code throws ArgumentException.
            switch( blockCode )
            {
                case BLOCKCODE_BRUSHIDS:
                    return _brushRefOffset;
                case BLOCKCODE_PENIDS:
                    return _penRefOffset;
                case BLOCKCODE_SYMBOLIDS:
                    return _symbolRefOffset;
                case BLOCKCODE_KEYS:
                    return _keyBlockOffset;
            }
            throw new ArgumentException();
        }
        #endregion

        #region Export&Import
        /// <summary>
        /// Imports the blocks in the order ExportBlocks wrote them (brushes, pens, symbols, keys),
        /// and only for blocks this renderer had; a different order would read each block from
        /// another block's data.
        /// </summary>
        public override void FinishImport( Stream source, Dictionary<int, int> keyRewriteTable )
        {
            base.FinishImport( source, keyRewriteTable );
            // A null source means there is no block data to read, so only the base import work
            // happens.
            if( source == null )
                return;
            if( _brushRefOffset >= 0 )
                _brushRefOffset = _owner.Project.ImportBlock( source, Tools.GetIntKey( Owner.Key ), false );
            if( _penRefOffset >= 0 )
                _penRefOffset = _owner.Project.ImportBlock( source, Tools.GetIntKey( Owner.Key ), false );
            if( _symbolRefOffset >= 0 )
                _symbolRefOffset = _owner.Project.ImportBlock( source, Tools.GetIntKey( Owner.Key ), false );
            if( _keyBlockOffset >= 0 )
                _keyBlockOffset = _owner.Project.ImportBlock( source, Tools.GetIntKey( Owner.Key ), false );
        }

        /// <summary>
        /// Sets of palette indices actually referenced during export; only the keys matter, and
        /// each dictionary's count is the size of the compacted palette.
        /// </summary>
        private class ExportHints
        {
            public Dictionary<int, bool> usedBrushes = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedPens = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedSymbols = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Collects which palette entries are referenced by live objects, always including the
        /// valid last-used entry, and returns them as export hints. Point layers then also export
        /// the resource of each used symbol, once per symbol key across the whole export.
        /// </summary>
        public override void ExportResources( Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers )
        {
            _layer.ReadLock();
            ExportHints hint = new ExportHints();
            switch( _layer.Type )
            {
                case LayerType.ltPolygonLayer:
                    if( _lastBrushUsed >= 0 && _lastBrushUsed < _brushes.Count )
                        hint.usedBrushes[_lastBrushUsed] = true;
                    if( _lastPenUsed >= 0 && _lastPenUsed < _pens.Count )
                        hint.usedPens[_lastPenUsed] = true;
                    for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    {
                        if( _layer.IsDeletedOrGrouped_Impl( i ) )
                            continue;
                        int bid = GetBrushIndex( i );
                        if( bid >= 0 && bid < _brushes.Count )
                            hint.usedBrushes[bid] = true;
                        int pid = GetPenIndex( i );
                        if( pid >= 0 && pid < _pens.Count )
                            hint.usedPens[pid] = true;
                    }
                    break;
                case LayerType.ltLineLayer:
                    if( _lastPenUsed >= 0 && _lastPenUsed < _pens.Count )
                        hint.usedPens[_lastPenUsed] = true;
                    for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    {
                        if( _layer.IsDeletedOrGrouped_Impl( i ) )
                            continue;
                        int pid = GetPenIndex( i );
                        if( pid >= 0 && pid < _pens.Count )
                            hint.usedPens[pid] = true;
                    }
                    break;
                case LayerType.ltPointLayer:
                    if( _lastSymbolUsed >= 0 && _lastSymbolUsed < _symbols.Count )
                        hint.usedSymbols[_lastSymbolUsed] = true;
                    for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    {
                        if( _layer.IsDeletedOrGrouped_Impl( i ) )
                            continue;
                        int sid = GetSymbolIndex( i );
                        if( sid >= 0 && sid < _symbols.Count )
                            hint.usedSymbols[sid] = true;
                    }
                    break;
            }
            exportHints = hint;
            // Only symbols refer to project resources, so other layer types end once the hints are
            // built.
            if( _layer.Type != LayerType.ltPointLayer )
                return; // that's all
            if( destination == null )
                return;

            // symbols need export
            for( int i = 0; i < _symbols.Count; ++i )
            {
                if( !hint.usedSymbols.ContainsKey( i ) )
                    continue;
                SymbolDescription sd = _symbols[i];
                // Unbound symbols are bound first so they have a resource key; the bound copy is
                // written back into the palette.
                if( !sd.IsBound )
                {
                    _owner.Project.BindSymbol( ref sd );
                    _symbols[i] = sd;
                }
                // Symbol keys already in the table were exported by another member, so they are
                // skipped.
                if( exportedKeyTable.ContainsKey( sd.SymbolKey ) )
                    continue;
                _owner.Project.ExportResource( sd.SymbolKey, destination );
                exportedKeyTable[sd.SymbolKey] = null;
                if( exportedMembers != null )
                    exportedMembers.Add( _owner.Project.GetResource( sd.SymbolKey ) );
            }
        }

        /// <summary>
        /// Writes the reference blocks and the key block to the export stream in object order.
        /// Reference entries are renumbered to the compacted palette whenever some entries are
        /// unused.
        /// </summary>
        public override void ExportBlocks( Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints )
        {
            ExportHints hint = (ExportHints)exportHints;

            TestRealloc();

            if( _brushRefOffset >= 0 )
            {
                // Renumbering table from old to new index: for example, used {0, 2} out of 3 gives
                // [0, 0, 1]. Unused entries map to 0, a value no live object stores.
                if( hint.usedBrushes.Count < _brushes.Count )
                {
                    int[] lastNewValue = null;
                    lastNewValue = new int[_brushes.Count];
                    int current = 0;
                    for( int i = 0; i < _brushes.Count; ++i )
                    {
                        if( !hint.usedBrushes.ContainsKey( i ) )
                            continue;
                        lastNewValue[i] = current;
                        ++current;
                    }
                    _owner.Project.ExportBlockRewriting( destination, objectOrder, 4, _brushRefOffset, 0, lastNewValue, true, 0, Owner.Key );
                }
                else
                    _owner.Project.ExportBlock( destination, objectOrder, 4, _brushRefOffset, true, 0, Owner.Key );
            }

            if( _penRefOffset >= 0 )
            {
                if( hint.usedPens.Count < _pens.Count )
                {
                    int[] lastNewValue = null;
                    lastNewValue = new int[_pens.Count];
                    int current = 0;
                    for( int i = 0; i < _pens.Count; ++i )
                    {
                        if( !hint.usedPens.ContainsKey( i ) )
                            continue;
                        lastNewValue[i] = current;
                        ++current;
                    }
                    _owner.Project.ExportBlockRewriting( destination, objectOrder, 4, _penRefOffset, 0, lastNewValue, true, 0, Owner.Key );
                }
                else
                    _owner.Project.ExportBlock( destination, objectOrder, 4, _penRefOffset, true, 0, Owner.Key );
            }

            if( _symbolRefOffset >= 0 )
            {
                if( hint.usedSymbols.Count < _symbols.Count )
                {
                    int[] lastNewValue = null;
                    lastNewValue = new int[_symbols.Count];
                    int current = 0;
                    for( int i = 0; i < _symbols.Count; ++i )
                    {
                        if( !hint.usedSymbols.ContainsKey( i ) )
                            continue;
                        lastNewValue[i] = current;
                        ++current;
                    }
                    _owner.Project.ExportBlockRewriting( destination, objectOrder, 4, _symbolRefOffset, 0, lastNewValue, true, 0, Owner.Key );
                }
                else
                    _owner.Project.ExportBlock( destination, objectOrder, 4, _symbolRefOffset, true, 0, Owner.Key );
            }

            // The key block is written last and never renumbered, since it holds object keys
            // rather than palette indices.
            if( _keyBlockOffset >= 0 )
                _owner.Project.ExportBlock( destination, objectOrder, 4, _keyBlockOffset, true, 0xFF, Owner.Key );
        }

        /// <summary>
        /// Builds the copied renderer's blocks in its own project from this renderer's blocks,
        /// using the same renumbering tables as ExportBlocks, then patches the copy's stored
        /// offsets through WriteBack.
        /// </summary>
        public override unsafe void DuplicateBlocks( IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints )
        {
            TestRealloc();
            IndividualRenderer copiedIR = (IndividualRenderer)copiedRenderer;
            ExportHints hint = (ExportHints)exportHints;

            if( _brushRefOffset >= 0 )
            {
                // One entry per object in the new order, but never less than header plus 8 bytes;
                // for example, zero objects still allocate header plus 8.
                long size = 4 * objectOrder.Count + sizeof( RGX_BlockHeader );
                if( size < sizeof( RGX_BlockHeader ) + 8 )
                    size = sizeof( RGX_BlockHeader ) + 8;
                copiedIR._brushRefOffset = copiedIR._owner.Project.AllocateBlock( Tools.GetIntKey( copiedIR._owner.Key ), size );
                // The stream writes into the newly allocated block of the copy, so ExportBlock
                // fills it in place instead of writing to an export file.
                using( System.IO.Stream brush = new CacheBlockStream( (Project)copiedIR._owner.Project, copiedIR._brushRefOffset, copiedIR.Owner.Key ) )
                {
                    if( hint.usedBrushes.Count < _brushes.Count )
                    {
                        int[] lastNewValue = null;
                        lastNewValue = new int[_brushes.Count];
                        int current = 0;
                        for( int i = 0; i < _brushes.Count; ++i )
                        {
                            if( !hint.usedBrushes.ContainsKey( i ) )
                                continue;
                            lastNewValue[i] = current;
                            ++current;
                        }
                        _owner.Project.ExportBlockRewriting( brush, objectOrder, 4, _brushRefOffset, 0, lastNewValue, false, 0, Owner.Key );
                    }
                    else
                        _owner.Project.ExportBlock( brush, objectOrder, 4, _brushRefOffset, false, 0, Owner.Key );
                }
            }

            if( _penRefOffset >= 0 )
            {
                long size = 4 * objectOrder.Count + sizeof( RGX_BlockHeader );
                if( size < sizeof( RGX_BlockHeader ) + 8 )
                    size = sizeof( RGX_BlockHeader ) + 8;
                copiedIR._penRefOffset = copiedIR._owner.Project.AllocateBlock( Tools.GetIntKey( copiedIR._owner.Key ), size );
                using( System.IO.Stream pen = new CacheBlockStream( (Project)copiedIR._owner.Project, copiedIR._penRefOffset, copiedIR.Owner.Key ) )
                {
                    if( hint.usedPens.Count < _pens.Count )
                    {
                        int[] lastNewValue = null;
                        lastNewValue = new int[_pens.Count];
                        int current = 0;
                        for( int i = 0; i < _pens.Count; ++i )
                        {
                            if( !hint.usedPens.ContainsKey( i ) )
                                continue;
                            lastNewValue[i] = current;
                            ++current;
                        }
                        _owner.Project.ExportBlockRewriting( pen, objectOrder, 4, _penRefOffset, 0, lastNewValue, false, 0, Owner.Key );
                    }
                    else
                        _owner.Project.ExportBlock( pen, objectOrder, 4, _penRefOffset, false, 0, Owner.Key );
                }
            }

            if( _symbolRefOffset >= 0 )
            {
                long size = 4 * objectOrder.Count + sizeof( RGX_BlockHeader );
                if( size < sizeof( RGX_BlockHeader ) + 8 )
                    size = sizeof( RGX_BlockHeader ) + 8;
                copiedIR._symbolRefOffset = copiedIR._owner.Project.AllocateBlock( Tools.GetIntKey( copiedIR._owner.Key ), size );
                using( System.IO.Stream symbol = new CacheBlockStream( (Project)copiedIR._owner.Project, copiedIR._symbolRefOffset, copiedIR.Owner.Key ) )
                {
                    if( hint.usedSymbols.Count < _symbols.Count )
                    {
                        int[] lastNewValue = null;
                        lastNewValue = new int[_symbols.Count];
                        int current = 0;
                        for( int i = 0; i < _symbols.Count; ++i )
                        {
                            if( !hint.usedSymbols.ContainsKey( i ) )
                                continue;
                            lastNewValue[i] = current;
                            ++current;
                        }
                        _owner.Project.ExportBlockRewriting( symbol, objectOrder, 4, _symbolRefOffset, 0, lastNewValue, false, 0, Owner.Key );
                    }
                    else
                        _owner.Project.ExportBlock( symbol, objectOrder, 4, _symbolRefOffset, false, 0, Owner.Key );
                }
            }

            if( _keyBlockOffset >= 0 )
            {
                long size = 4 * objectOrder.Count + sizeof( RGX_BlockHeader );
                if( size < sizeof( RGX_BlockHeader ) + 8 )
                    size = sizeof( RGX_BlockHeader ) + 8;
                copiedIR._keyBlockOffset = copiedIR._owner.Project.AllocateBlock( Tools.GetIntKey( copiedIR._owner.Key ), size );
                using( System.IO.Stream keys = new CacheBlockStream( (Project)copiedIR._owner.Project, copiedIR._keyBlockOffset, copiedIR.Owner.Key ) )
                {
                    _owner.Project.ExportBlock( keys, objectOrder, 4, _keyBlockOffset, false, 0xFF, Owner.Key );
                }
            }
            // only update blockrefs here
            // (this is both hacky and just fine)
            copiedIR.WriteBack();
        }

        /// <summary>
        /// Publishes the current block offsets to the renderer's stored form, as XPath updates for
        /// XML owners or as a patched binary record otherwise. A negative write-back offset skips
        /// it.
        /// </summary>
        unsafe void WriteBack()
        {
            if( _writeBackInternalOffset < 0 )
                return;

            if( _owner.StoredInXml )
            {
                Dictionary<string, long> updates = new Dictionary<string, long>();
                updates[XmlTools.CreateDataBlockXPath( this, "objectKeys" )] = _keyBlockOffset;
                updates[XmlTools.CreateDataBlockXPath( this, "brushes" )] = _brushRefOffset;
                updates[XmlTools.CreateDataBlockXPath( this, "pens" )] = _penRefOffset;
                updates[XmlTools.CreateDataBlockXPath( this, "symbols" )] = _symbolRefOffset;
                _owner.Project.UpdateXmlOffsets( _owner.DataOffset, _owner.Key, updates );
                return;
            }
            long rendererOffset = _owner.DataOffset;
            RGX_IndividualRenderer data = new RGX_IndividualRenderer();
            // The record range is reverted before it is read, so the patch starts from the
            // project's stored record and only the four offsets change.
            _owner.Project.Revert( rendererOffset, _writeBackInternalOffset, sizeof( RGX_IndividualRenderer ), _owner.Key );
            _owner.Project.ReadTo( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), _owner.Key );
            data.PenRefBlockOffset = _penRefOffset;
            data.SymbolRefBlockOffset = _symbolRefOffset;
            data.BrushRefBlockOffset = _brushRefOffset;
            data.KeyBlockOffset = _keyBlockOffset;
            _owner.Project.WriteFrom( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), _owner.Key );
            _owner.Project.Save( rendererOffset, _writeBackInternalOffset, sizeof( RGX_IndividualRenderer ), Owner.Key );
        }

        /// <summary>
        /// Removes the renderer from the project
        /// </summary>
        public override void Revert()
        {
            // Reverts each existing block in the project and then disposes, which also removes
            // event registrations.
            Project proj = (Project)_owner.Project;
            if( _keyBlockOffset >= 0 )
                _owner.Project.Revert( _keyBlockOffset, Owner.Key );
            if( _brushRefOffset >= 0 )
                _owner.Project.Revert( _brushRefOffset, Owner.Key );
            if( _penRefOffset >= 0 )
                _owner.Project.Revert( _penRefOffset, Owner.Key );
            if( _symbolRefOffset >= 0 )
                _owner.Project.Revert( _symbolRefOffset, Owner.Key );
            Dispose();
        }
        #endregion

        public override bool LegendUpdate()
        {
            return true;
        }

        #region Copy Brushes&Pens
        /// <summary>
        /// Takes over another renderer's brush palette, and copies each object's brush index only
        /// where the other renderer's key block records the same key for that slot; every other
        /// slot gets index 0. Bracketed by BrushChanged events over all objects and recorded for
        /// undo.
        /// </summary>
        public unsafe void CopyBrushesFrom( IndividualRenderer ir, Transaction ta )
        {
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, false, range );

            Project proj = (Project)_owner.Project;
            ta.SaveObjectMemento( this );
            _brushes = new List<BrushDescription>( ir._brushes );
            // Both renderers need brush and key blocks big enough for this layer's physical
            // objects before the parallel streams read and write one entry per object.
            TestRealloc( brushes: true );
            ir.TestRealloc( brushes: true );
            long brushRefSize = proj.GetBlockSize( _brushRefOffset );
            ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ), brushRefSize - sizeof( RGX_BlockHeader ) );

            // write to the colorref offset for all objects in the colorref
            using( CacheBlockStream insertBrushKeys = new CacheBlockStream( (Project)ir._owner.Project, ir._keyBlockOffset, ir._owner.Key, true ) )
            using( CacheBlockStream insertBrushIds = new CacheBlockStream( (Project)ir._owner.Project, ir._brushRefOffset, ir._owner.Key, true ) )
            using( CacheBlockStream source = new CacheBlockStream( proj, _brushRefOffset, _owner.Key ) )
            {
                using( BinaryReader keyReader = new BinaryReader( insertBrushKeys ) )
                using( BinaryReader valueReader = new BinaryReader( insertBrushIds ) )
                using( BinaryWriter bw = new BinaryWriter( source ) )
                {
                    // The streams advance one 4-byte entry per physical object, so the source
                    // renderer's blocks are read in this layer's unsorted order.
                    for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    {
                        int insertBrushKey = keyReader.ReadInt32();
                        int insertBrushId = valueReader.ReadInt32();
                        // Negative keys, deleted or grouped objects and slots whose key differs
                        // from this layer's key all get index 0.
                        if( insertBrushKey < 0 || _layer.IsDeletedOrGrouped_Impl( i ) || insertBrushKey != _layer.UnsortedIndexToKey_Impl( i ) )
                            bw.Write( 0 );
                        else
                            bw.Write( insertBrushId );
                    }
                }
                source.CloseWithoutSaving();
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.BrushChanged, true, range );
        }

        /// <summary>
        /// Copies all pens from another individual renderer to this one.
        /// </summary>
        public unsafe void CopyPensFrom( IndividualRenderer ir, Transaction ta )
        {
            // Pen counterpart of CopyBrushesFrom, using the other renderer's key block and pen
            // block.
            EventHub.ObjectRange range = new EventHub.ObjectRange(
                        0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl() );
            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, false, range );

            Project proj = (Project)_owner.Project;
            ta.SaveObjectMemento( this );
            _pens = new List<PenDescription>( ir._pens );
            TestRealloc( pens: true );
            ir.TestRealloc( pens: true );
            long penRefSize = proj.GetBlockSize( _penRefOffset );
            ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, sizeof( RGX_BlockHeader ), penRefSize - sizeof( RGX_BlockHeader ) );

            // write to the penref offset for all copied objects
            using( CacheBlockStream insertPenKeys = new CacheBlockStream( (Project)ir._owner.Project, ir._keyBlockOffset, ir._owner.Key, true ) )
            using( CacheBlockStream insertPenIds = new CacheBlockStream( (Project)ir._owner.Project, ir._penRefOffset, ir._owner.Key, true ) )
            using( CacheBlockStream source = new CacheBlockStream( proj, _penRefOffset, _owner.Key ) )
            {
                using( BinaryReader keyReader = new BinaryReader( insertPenKeys ) )
                using( BinaryReader valueReader = new BinaryReader( insertPenIds ) )
                using( BinaryWriter bw = new BinaryWriter( source ) )
                {
                    for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
                    {
                        int insertPenKey = keyReader.ReadInt32();
                        int insertPenId = valueReader.ReadInt32();
                        if( insertPenKey < 0 || _layer.IsDeletedOrGrouped_Impl( i ) || insertPenKey != _layer.UnsortedIndexToKey_Impl( i ) )
                            bw.Write( 0 );
                        else
                            bw.Write( insertPenId );
                    }
                }
                source.CloseWithoutSaving();
            }
            EventHub.FireEvent( ta, this, EventHub.EventType.PenChanged, true, range );
        }
        #endregion

        /// <summary>
        /// Marks the resource keys of every symbol used by a live object or as last-used; only
        /// point layers have such symbols.
        /// </summary>
        public override void GetUsedResources( Dictionary<string, bool> usedResourceKeys )
        {
            if( _layer.Type != LayerType.ltPointLayer )
                return;

            // find all used symbols
            Dictionary<int, bool> symbolIDs = new Dictionary<int, bool>();
            if( _lastSymbolUsed >= 0 && _lastSymbolUsed < _symbols.Count )
                symbolIDs[_lastSymbolUsed] = true;
            for( int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i )
            {
                if( !_layer.IsDeletedOrGrouped_Impl( i ) )
                {
                    int id = GetSymbolIndex( i );
                    if( id >= 0 && id < _symbols.Count )
                        symbolIDs[id] = true;
                }
            }

            // Symbols are bound on demand so each has a resource key; the bound copy replaces the
            // palette entry.
            foreach( int symbolID in symbolIDs.Keys )
            {
                SymbolDescription symbol = _symbols[symbolID];
                if( !symbol.IsBound )
                {
                    _owner.Project.BindSymbol( ref symbol );
                    _symbols[symbolID] = symbol;
                }
                usedResourceKeys[symbol.SymbolKey] = true;
            }
        }

        /// <summary>
        /// Reads the transparency flag under the owner's read lock inside a short transaction.
        /// </summary>
        public override bool UsesIndividualBrushes
        {
            get
            {
                Transaction ta = _owner.StartAndGetTransaction( null );
                try
                {
                    _owner.ReadLock( ta );
                    return !_transparent;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        public override bool UsesIndividualPens
        {
            get
            {
                return true;
            }
        }

        public override bool UsesIndividualSymbols
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This method stores the complete state of this rendering rule in the undo
        /// buffer. It should not be used outside of the context of the backend.
        /// </summary>
        internal unsafe void StoreAllForUndo( Transaction ta )
        {
            // Saves the key and reference entries of every physical object slot for undo after
            // growing the blocks, so a following bulk rewrite can be undone.
            TestRealloc();
            if( _keyBlockOffset >= 0 )
                ta.SaveRawUndoData( this, BLOCKCODE_KEYS, _keyBlockOffset, sizeof( RGX_BlockHeader ), 4 * _layer.PhysicalObjectCount_Impl );
            if( _brushRefOffset >= 0 )
                ta.SaveRawUndoData( this, BLOCKCODE_BRUSHIDS, _brushRefOffset, sizeof( RGX_BlockHeader ), 4 * _layer.PhysicalObjectCount_Impl );
            if( _penRefOffset >= 0 )
                ta.SaveRawUndoData( this, BLOCKCODE_PENIDS, _penRefOffset, sizeof( RGX_BlockHeader ), 4 * _layer.PhysicalObjectCount_Impl );
            if( _symbolRefOffset >= 0 )
                ta.SaveRawUndoData( this, BLOCKCODE_SYMBOLIDS, _symbolRefOffset, sizeof( RGX_BlockHeader ), 4 * _layer.PhysicalObjectCount_Impl );
        }

        /// <summary>
        /// Each draw begins by growing the blocks, so object slots added since the last edit can be
        /// read.
        /// </summary>
        protected override void BeginDraw()
        {
            TestRealloc();
        }

        #region Block destroyal
        /// <summary>
        /// Frees reference blocks whose palettes hold fewer than two entries, since the index
        /// getters then answer 0 without reading. The key block is freed once no reference block
        /// remains. Freed offsets are reported as -1 through updates or the binary record.
        /// </summary>
        public override unsafe void DestroyUnnecessaryBlocks( Dictionary<string, long> updates )
        {
            bool writeBack = false;
            if( _brushes.Count < 2 && _brushRefOffset >= 0 )
            {
                _owner.Project.DeallocateBlock( _brushRefOffset );
                _brushRefOffset = -1;
                writeBack = true;
                if( _writeBackInternalOffset >= 0 )
                    updates[XmlTools.CreateDataBlockXPath( this, "brushes" )] = _brushRefOffset;
            }
            if( _pens.Count < 2 && _penRefOffset >= 0 )
            {
                _owner.Project.DeallocateBlock( _penRefOffset );
                _penRefOffset = -1;
                writeBack = true;
                if( _writeBackInternalOffset >= 0 )
                    updates[XmlTools.CreateDataBlockXPath( this, "pens" )] = _penRefOffset;
            }
            if( _symbols.Count < 2 && _symbolRefOffset >= 0 )
            {
                _owner.Project.DeallocateBlock( _symbolRefOffset );
                _symbolRefOffset = -1;
                writeBack = true;
                if( _writeBackInternalOffset >= 0 )
                    updates[XmlTools.CreateDataBlockXPath( this, "symbols" )] = _symbolRefOffset;
            }
            // The key block is only needed to validate reference entries, so it goes once no
            // reference block remains.
            if( _brushRefOffset < 0 && _penRefOffset < 0 && _symbolRefOffset < 0 && _keyBlockOffset >= 0 )
            {
                _owner.Project.DeallocateBlock( _keyBlockOffset );
                _keyBlockOffset = -1;
                writeBack = true;
                if( _writeBackInternalOffset >= 0 )
                    updates[XmlTools.CreateDataBlockXPath( this, "objectKeys" )] = _keyBlockOffset;
            }

            // For binary owners the renderer record is patched with the new offsets and saved; XML
            // owners rely on the updates dictionary filled above.
            if( writeBack && _writeBackInternalOffset >= 0 && !_owner.StoredInXml )
            {
                // update internal offsets
                long rendererOffset = _owner.DataOffset;
                RGX_IndividualRenderer data = new RGX_IndividualRenderer();
                _owner.Project.ReadTo( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), _owner.Key );
                data.BrushRefBlockOffset = _brushRefOffset;
                data.PenRefBlockOffset = _penRefOffset;
                data.SymbolRefBlockOffset = _symbolRefOffset;
                data.KeyBlockOffset = _keyBlockOffset;
                _owner.Project.WriteFrom( rendererOffset, _writeBackInternalOffset, &data, sizeof( RGX_IndividualRenderer ), _owner.Key );
                _owner.Project.Save( rendererOffset, _writeBackInternalOffset, sizeof( RGX_IndividualRenderer ), _owner.Key );
            }
        }
        #endregion

        #region XML
        /// <summary>
        /// Writes the flag, last-used indices, block references and palettes as attributes and
        /// child elements; with export hints only used entries are written, and the last-used
        /// indices are renumbered the same way as in SaveData.
        /// </summary>
        public override XmlElement CreateXml( XmlDocument xmlDoc, bool saveBlocks, object exportHints )
        {
            // With saveBlocks set the internal write-back offset is set to 1, so later block moves
            // are reported to the XML form.
            if( saveBlocks )
                WriteBackInternalOffset = 1;
            ExportHints hint = (ExportHints)exportHints;
            XmlElement rendererElt = xmlDoc.CreateElement( "individualRenderer" );
            rendererElt.SetAttribute( "transparent", XmlTools.Format( _transparent ) );
            int lastBrush = _lastBrushUsed;
            int lastPen = _lastPenUsed;
            int lastSymbol = _lastSymbolUsed;
            if( hint != null )
            {
                if( hint.usedBrushes != null )
                {
                    for( int i = lastBrush; i >= 0; --i )
                    {
                        if( !hint.usedBrushes.ContainsKey( i ) )
                            lastBrush--;
                    }
                }
                if( hint.usedPens != null )
                {
                    for( int i = lastPen; i >= 0; --i )
                    {
                        if( !hint.usedPens.ContainsKey( i ) )
                            lastPen--;
                    }
                }
                if( hint.usedSymbols != null )
                {
                    for( int i = lastSymbol; i >= 0; --i )
                    {
                        if( !hint.usedSymbols.ContainsKey( i ) )
                            lastSymbol--;
                    }
                }
            }
            rendererElt.SetAttribute( "lastBrush", XmlTools.Format( lastBrush ) );
            rendererElt.SetAttribute( "lastPen", XmlTools.Format( lastPen ) );
            rendererElt.SetAttribute( "lastSymbol", XmlTools.Format( lastSymbol ) );
            // Block elements are written only for existing blocks; LoadData reads each offset back
            // by its element name.
            if( _brushRefOffset >= 0 )
            {
                if( saveBlocks )
                    _owner.Project.Save( _brushRefOffset, Owner.Key );
                rendererElt.AppendChild( XmlTools.CreateDataBlockElement( xmlDoc, "brushes", _brushRefOffset ) );
            }
            if( _penRefOffset >= 0 )
            {
                if( saveBlocks )
                    _owner.Project.Save( _penRefOffset, Owner.Key );
                rendererElt.AppendChild( XmlTools.CreateDataBlockElement( xmlDoc, "pens", _penRefOffset ) );
            }
            if( _symbolRefOffset >= 0 )
            {
                if( saveBlocks )
                    _owner.Project.Save( _symbolRefOffset, Owner.Key );
                rendererElt.AppendChild( XmlTools.CreateDataBlockElement( xmlDoc, "symbols", _symbolRefOffset ) );
            }
            if( _keyBlockOffset >= 0 )
            {
                if( saveBlocks )
                    _owner.Project.Save( _keyBlockOffset, Owner.Key );
                rendererElt.AppendChild( XmlTools.CreateDataBlockElement( xmlDoc, "objectKeys", _keyBlockOffset ) );
            }
            // Palette elements follow the block elements, and their order fixes the indices on
            // reload, so filtering here must match the renumbering applied to the blocks.
            for( int i = 0; i < _brushes.Count; ++i )
            {
                if( hint == null || hint.usedBrushes.ContainsKey( i ) )
                    rendererElt.AppendChild( XmlTools.CreateBrushElement( xmlDoc, "brush", _brushes[i] ) );
            }
            for( int i = 0; i < _pens.Count; ++i )
            {
                if( hint == null || hint.usedPens.ContainsKey( i ) )
                    rendererElt.AppendChild( XmlTools.CreatePenElement( xmlDoc, "pen", _pens[i] ) );
            }
            for( int i = 0; i < _symbols.Count; ++i )
            {
                if( hint == null || hint.usedSymbols.ContainsKey( i ) )
                {
                    // CreateSymbolElement takes the symbol by reference and may change it, so the
                    // result is stored back into the palette.
                    SymbolDescription sd = _symbols[i];
                    rendererElt.AppendChild( XmlTools.CreateSymbolElement( xmlDoc, "symbol", ref sd, (Project)_owner.Project ) );
                    _symbols[i] = sd;
                }
            }
            return rendererElt;
        }

        /// <summary>
        /// XML counterpart of the stream import: each existing block is read through its named
        /// data-block element, in brush, pen, symbol and key order.
        /// </summary>
        public override void FinishImport( Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue )
        {
            base.FinishImport( source, keyRewriteTable );
            if( source == null )
                return;
            if( _brushRefOffset >= 0 )
                _brushRefOffset = _owner.Project.ImportXmlDataBlock( rendererElement, "brushes", pathQueue, source, Owner.Key );
            if( _penRefOffset >= 0 )
                _penRefOffset = _owner.Project.ImportXmlDataBlock( rendererElement, "pens", pathQueue, source, Owner.Key );
            if( _symbolRefOffset >= 0 )
                _symbolRefOffset = _owner.Project.ImportXmlDataBlock( rendererElement, "symbols", pathQueue, source, Owner.Key );
            if( _keyBlockOffset >= 0 )
                _keyBlockOffset = _owner.Project.ImportXmlDataBlock( rendererElement, "objectKeys", pathQueue, source, Owner.Key );
        }
        #endregion

        /// <summary>
        /// True when no brush draws anything visible. The background colour only counts for brushes
        /// other than solid ones.
        /// </summary>
        bool OnlyTransparentBrushes( MapItem skinItem, float effectiveScale )
        {
            // The brushes come from GetBrushes, so skin overrides are included in the check.
            foreach( BrushDescription bd in GetBrushes( skinItem, effectiveScale ) )
            {
                if( bd.Foreground.A > 0 )
                    return false;
                if( bd.Type != BrushType.Solid ) //a solid brush ignores its background
                    if( bd.Background.A > 0 )
                        return false;
            }
            return true;
        }

        /// <summary>
        /// True when no part of any pen, skin override included, draws a visible foreground, or a
        /// visible background under a dash style other than NoLine.
        /// </summary>
        bool OnlyInvisiblePens( MapItem skinItem, float effectiveScale )
        {
            foreach( PenDescription pd in GetPens( skinItem, effectiveScale ) )
            {
                foreach( PenPartDescription ppd in pd.Parts )
                {
                    if( ppd.Foreground.A > 0 )
                        return false;
                    if( ppd.DashStyle != RegioDashStyle.NoLine ) //if no real line, background is ignored
                        if( ppd.Background.A > 0 )
                            return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a one-row, two-column legend entry: a style sample on the left and the layer's
        /// generic name on the right. Polygons show their brushes, or only the first pen when fills
        /// are transparent. Lines show the first pen and points the first symbol. Null is returned
        /// when nothing visible remains.
        /// </summary>
        public override MapLegendBlock GetLegendBlock( MapItem skinItem, float effectiveScale )
        {
            MapLegendBlock block1 = null;


            switch( _layer.Type )
            {
                case LayerType.ltPolygonLayer:

                    // Transparent or invisible fills leave only the outline to show; with no
                    // visible pen either there is no legend entry.
                    if( _transparent || OnlyTransparentBrushes( skinItem, effectiveScale ) )
                    {
                        if( _pens.Count > 0 && !OnlyInvisiblePens( skinItem, effectiveScale ) )
                            block1 = new PenLegendBlock( GetPens( skinItem, effectiveScale )[0] );
                        else
                            return null;
                    }
                    else
                    {
                        IList<BrushDescription> brushes = GetBrushes( skinItem, effectiveScale );
                        if( brushes.Count > 0 )
                            block1 = new MultiBrushLegendBlock( brushes );
                        else
                            return null;
                    }
                    break;

                case LayerType.ltLineLayer:

                    if( _pens.Count > 0 && !OnlyInvisiblePens( skinItem, effectiveScale ) )
                        block1 = new PenLegendBlock( GetPens( skinItem, effectiveScale )[0] );
                    else
                        return null;
                    break;

                case LayerType.ltPointLayer:

                    if( _symbols.Count > 0 )
                        block1 = new SymbolLegendBlock( GetSymbols( skinItem, effectiveScale )[0], _owner.Project, true );
                    else
                        return null;
                    break;
            }

            // The table holds the sample and the text label side by side.
            TableLegendBlock block = new TableLegendBlock( 1, 2, 1 );
            block.SetChild( 0, 0, block1 );

            block.SetChild( 0, 1, new TextLegendBlock( MapLegendElement.GetGenericLayerName( _layer ), LegendTextStyle.Indicates,
                System.Drawing.StringAlignment.Near ) );

            return block;
        }

        protected override void UpdateChildAttributes()
        {
            // nothing to do
        }
    }
}
