/*
 * Keeps per-object style overrides for the objects of one layer, drawn on a map layer or a layout.
 * It holds five style lists in memory and five parallel reference blocks in the project store that
 * map each unsorted object slot to a list index, with a key block that checks each slot still
 * belongs to the same object. Formatting requests arrive as string-keyed SetParameter and
 * GetParameter calls inside a transaction and are routed to per-style Set and Get helpers, which
 * log mementos and raw block undo data before writing and fire paired change events. Drawing goes
 * through InitAttributes and DrawImage, which use a stored style when a slot holds one and
 * otherwise fall back to the element's own style. TestRealloc grows the blocks as the layer's
 * object count hint rises and runs before slot access, and the record is saved and loaded as
 * binary or XML, optionally compacted by export hints that drop unused styles and remap stored
 * indices.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;                                            // nur um die Laufzeitinformationen zu erhalten...

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.LowLevelBackend;                             // DrawManager
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;                                      // Geometrie-Datentypen
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Styles the objects of one layer from five shared lists (brushes, pens, shadows, fonts,
    /// symbols). Five parallel reference blocks in the project store hold one 4-byte list index per
    /// unsorted object, and a key block holds the object key each entry was written for. A slot
    /// whose key no longer matches is treated as unset (-1), and the object's own element style
    /// applies.
    /// </summary>
    public class ObjectRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region constants

        /// <summary>
        /// Block codes passed to SaveRawUndoData and resolved back to offsets by GetBaseOffset. The
        /// values must match the switch cases there and the literal codes 1..5 used in the Set*
        /// methods.
        /// </summary>
        private const int BLOCKCODE_KEYS = 0;
        /// <summary>
        /// Codes 1 to 5 follow the order brush, pen, shadow, font, image, the same order in which
        /// GetBaseOffset resolves them back to the matching offset fields.
        /// </summary>
        private const int BLOCKCODE_BRUSHIDS = 1;
        private const int BLOCKCODE_PENIDS = 2;
        private const int BLOCKCODE_SHADOWIDS = 3;
        private const int BLOCKCODE_FONTIDS = 4;
        private const int BLOCKCODE_IMAGEIDS = 5;

        #endregion

        #region private state

        /// <summary>
        /// The project member whose key and project own every block of this renderer: the layer
        /// itself for a layer-owned renderer, or the map's layout for a map-layer renderer.
        /// </summary>
        private ProjectMember _owner;
        /// <summary>
        /// Null for a layer-owned renderer. HandleEvents returns early while it is null, and the
        /// fallback pen and font lookups convert sizes through it.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// The layer whose objects are styled. Every slot index used with the blocks is an unsorted
        /// object index of this layer.
        /// </summary>
        private Layer _layer;
        /// <summary>
        /// Set by Dispose. GetParameter, SetParameter and InitAttributes test it and throw
        /// ObjectDisposedException once it is true.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Style lists indexed by the integers stored in the reference blocks. GetInternalIndex
        /// shares equal styles, and entries are only appended or replaced in place outside the
        /// full-replace path, so existing block values keep pointing at the same style.
        /// </summary>
        private List<BrushDescription> _brushes;
        private List<PenDescription> _pens;
        private List<ShadowDescription> _shadows;
        private List<SymbolDescription> _images;
        private List<FontDescription> _fonts;

        private int _projectID;

        /// <summary>
        /// Position of this renderer's record inside the owner's data. A negative value means the
        /// renderer is not linked, and TestRealloc and WriteBack then skip writing offsets back.
        /// </summary>
        private long _writeBackInternalOffset;

        /// <summary>
        /// Block offsets are negative when the block does not exist. Every save, revert, copy and
        /// export path checks for &gt;= 0 before touching a block.
        /// </summary>
        private long _keyBlockOffset;
        private long _penRefOffset;
        private long _brushRefOffset;
        private long _shadowRefOffset;
        private long _fontRefOffset;
        private long _imageRefOffset;

        /// <summary>
        /// Index of the style applied most recently in each list. It is kept in exports even when
        /// no object uses it, so the last-used style is not lost.
        /// </summary>
        private int _lastBrushUsed;
        private int _lastPenUsed;
        private int _lastShadowUsed;
        private int _lastFontUsed;
        private int _lastImageUsed;

        #endregion

        #region construction and initialization

        /// <summary>
        /// Constructor for a layer-owned renderer. A null reader allocates fresh blocks and default
        /// styles instead of reading saved data.
        /// </summary>
        public ObjectRenderer(Layer owner, BinaryReader br, long writeBackOffset) {
            // A layer-owned renderer stores its blocks under the layer's own key, because the
            // layer is both owner and styled layer.
            _owner = owner;
            _mapLayer = null;
            _layer = owner;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _shadows = new List<ShadowDescription>();
            _images = new List<SymbolDescription>();
            _fonts = new List<FontDescription>();

            _writeBackInternalOffset = writeBackOffset;

            _projectID = _owner.Project.ID;
            // LoadData runs after the lists exist, because it appends either the default styles or
            // the stored styles to them.
            LoadData(br);
            _disposed = false;
        }

        /// <summary>
        /// Constructor for a map-layer-owned renderer. The owner becomes the map's layout, so
        /// project blocks are keyed by the layout's key.
        /// </summary>
        public ObjectRenderer(MapLayer owner, BinaryReader br, long writeBackOffset) {
            // The cast requires the map's layout to be a Layout. All blocks of this renderer are
            // then allocated, read and saved under the layout's key.
            _owner = (Layout)owner.Map.Layout;
            _mapLayer = owner;
            // The styled objects still come from the underlying layer, while storage belongs to
            // the layout, so object indices and block ownership come from different members.
            _layer = (Layer)_mapLayer.Layer;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _shadows = new List<ShadowDescription>();
            _images = new List<SymbolDescription>();
            _fonts = new List<FontDescription>();

            _writeBackInternalOffset = writeBackOffset;

            _projectID = _owner.Project.ID;
            // Same order as the layer constructor: lists and write-back offset first, then
            // LoadData, then the disposed flag.
            LoadData(br);
            _disposed = false;
        }

        /// <summary>
        /// Builds the renderer from a saved objectRenderer element. No blocks are allocated here;
        /// the block offsets come from the element's data block children.
        /// </summary>
        public ObjectRenderer(Layer owner, XmlElement element) {
            _owner = owner;
            _mapLayer = null;
            _layer = owner;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _shadows = new List<ShadowDescription>();
            _images = new List<SymbolDescription>();
            _fonts = new List<FontDescription>();

            // An XML-loaded renderer is linked for write-back (offset >= 0). Reallocated block
            // offsets are then pushed into the XML through UpdateXmlOffsets.
            _writeBackInternalOffset = 1;

            _projectID = _owner.Project.ID;
            LoadData(element);
            _disposed = false;
        }

        /// <summary>
        /// Map-layer variant of the XML constructor. As in the binary map-layer constructor,
        /// storage belongs to the map's layout and the styled objects to the underlying layer.
        /// </summary>
        public ObjectRenderer(MapLayer owner, XmlElement element) {
            _owner = (Layout)owner.Map.Layout;
            _mapLayer = owner;
            _layer = (Layer)owner.Layer;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _shadows = new List<ShadowDescription>();
            _images = new List<SymbolDescription>();
            _fonts = new List<FontDescription>();

            _writeBackInternalOffset = 1;

            _projectID = _owner.Project.ID;
            LoadData(element);
            _disposed = false;
        }

        /// <summary>
        /// Uses the map layer's change path when the renderer belongs to a map layer and falls back
        /// to the layer's change path otherwise.
        /// </summary>
        public object[] ChangePath {
            get {
                if (_mapLayer != null) {
                    return _mapLayer.ChangePath;
                } else {
                    return _layer.ChangePath;
                }
            }
        }

        /// <summary>
        /// Every event type fired by this renderer is kept for replay.
        /// </summary>
        public bool SaveForReplay(EventHub.EventType type) {
            return true;
        }

        /// <summary>
        /// The "last" attributes default to 0 when absent. Style elements are read in document
        /// order, so their positions become the list indices stored in the reference blocks.
        /// </summary>
        private void LoadData(XmlElement element) {
            // The names used here (brushes, pens, symbols, fonts, shadows, objectKeys) must match
            // the data block names written by CreateXml and the XPaths built in TestRealloc and
            // WriteBack.
            _brushRefOffset = XmlTools.GetDataBlockOffset(element, "brushes");
            _penRefOffset = XmlTools.GetDataBlockOffset(element, "pens");
            _imageRefOffset = XmlTools.GetDataBlockOffset(element, "symbols");
            _fontRefOffset = XmlTools.GetDataBlockOffset(element, "fonts");
            _shadowRefOffset = XmlTools.GetDataBlockOffset(element, "shadows");
            _keyBlockOffset = XmlTools.GetDataBlockOffset(element, "objectKeys");
            _lastBrushUsed = XmlTools.ParseIntAttribute(element, "lastBrush", 0);
            _lastPenUsed = XmlTools.ParseIntAttribute(element, "lastPen", 0);
            _lastShadowUsed = XmlTools.ParseIntAttribute(element, "lastShadow", 0);
            _lastFontUsed = XmlTools.ParseIntAttribute(element, "lastFont", 0);
            _lastImageUsed = XmlTools.ParseIntAttribute(element, "lastSymbol", 0);
            // The lists are cleared before filling, so a second call replaces the styles instead
            // of appending to them.
            _brushes.Clear();
            _pens.Clear();
            _images.Clear();
            _shadows.Clear();
            _fonts.Clear();
            // A bare name in SelectNodes matches only direct child elements of the renderer
            // element, so styles nested deeper are not read.
            foreach (XmlElement e in element.SelectNodes("brush")) {
                _brushes.Add(XmlTools.ParseBrushElement(e));
            }
            foreach (XmlElement e in element.SelectNodes("pen")) {
                _pens.Add(XmlTools.ParsePenElement(e));
            }
            foreach (XmlElement e in element.SelectNodes("symbol")) {
                _images.Add(XmlTools.ParseSymbolElement(e));
            }
            foreach (XmlElement e in element.SelectNodes("shadow")) {
                _shadows.Add(XmlTools.ParseShadowElement(e));
            }
            foreach (XmlElement e in element.SelectNodes("font")) {
                _fonts.Add(XmlTools.ParseFontElement(e));
            }
        }

        /// <summary>
        /// Event registration is kept out of the constructors so it can run once all project
        /// members exist.
        /// </summary>
        public void InitDependencies() {
            // A renderer without a layer has nothing to listen to, so no handlers are registered.
            if (_layer != null) {
                RegisterEvents();
            }
        }

        /// <summary>
        /// Reads the binary record, or with a null reader creates a new renderer. The five style
        /// lists are read in the fixed order brush, pen, shadow, font, image, which must match
        /// SaveTo.
        /// </summary>
        private unsafe void LoadData(BinaryReader br) {
            // A null reader means a new renderer: blocks are allocated and filled with -1 so no
            // object has a stored style yet.
            if (br == null) {
                // neue Einträge anlegen

                if (_layer == null) {
                    // Without a layer no blocks are allocated and no default styles are added.
                    return;
                }

                // neuen Objektschlüssel-Block in der DB anlegen
                int layerObjectCount = System.Math.Max(_layer.ObjectCountHint, 32);
                // Each slot takes 4 bytes after the block header. For example, a hint of 10 is
                // raised to 32 slots, giving 128 bytes plus the header size.
                long fullBlockSize = 4 * ((long)layerObjectCount) + sizeof(RGX_BlockHeader);
                // Blocks are allocated under the owner's integer key, and that key is passed again
                // on every later read, write, save and revert.
                _keyBlockOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    // Every slot starts at -1, so no object has a key match yet and all objects
                    // fall back to their own element styles.
                    _owner.Project.WriteInt(_keyBlockOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                // neuen Brush-Index-Block in der DB anlegen, er wird mit der Anzahl der Einträge belegt
                _owner.Project.Save(_keyBlockOffset, _owner.Key);
                // The reference blocks get the same size as the key block, so slot i lines up
                // across all six blocks.
                _brushRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    _owner.Project.WriteInt(_brushRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                _owner.Project.Save(_brushRefOffset, _owner.Key);

                // neuen Pen-Index-Block in der DB anlegen, er wird mit der Anzahl der Einträge belegt
                _penRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    _owner.Project.WriteInt(_penRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                _owner.Project.Save(_penRefOffset, _owner.Key);

                // neuen Shadow-Index-Block in der DB anlegen, er wird mit der Anzahl der Einträge belegt
                _shadowRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    _owner.Project.WriteInt(_shadowRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                _owner.Project.Save(_shadowRefOffset, _owner.Key);

                // neuen Font-Index-Block in der DB anlegen, er wird mit der Anzahl der Einträge belegt
                _fontRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    _owner.Project.WriteInt(_fontRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                _owner.Project.Save(_fontRefOffset, _owner.Key);

                // neuen Image-Index-Block in der DB anlegen, er wird mit der Anzahl der Einträge belegt
                _imageRefOffset = _owner.Project.AllocateBlock(Tools.GetIntKey(_owner.Key), fullBlockSize);
                for (int i = 0; i < layerObjectCount; ++i) {
                    _owner.Project.WriteInt(_imageRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                }
                _owner.Project.Save(_imageRefOffset, _owner.Key);

                // und die Startbrushes, Pens etc. müssen ebenfalls angelegt werden
                _brushes.Add(BrushDescription.CreateDefault());
                _pens.Add(PenDescription.CreateDefault());
                _fonts.Add(FontDescription.CreateDefault());
                _shadows.Add(ShadowDescription.CreateDefault());
                _images.Add(SymbolDescription.CreateDefault());
                // Each list now holds one default entry, so index 0 is valid for the last-used
                // fields. The return skips the header read below, which applies only to stored
                // records.
                return;
            }
            // The fixed header carries the list counts that control how many style records follow
            // in the stream.
            RGX_ObjectRenderer rgx_oread = RGX_ObjectRenderer.ReadFrom(br);

            // Stored offsets are taken as they are. They are not checked against the current
            // object count here; TestRealloc grows the blocks later when the hint needs more
            // slots.
            _keyBlockOffset = rgx_oread.KeyBlockOffset;
            _brushRefOffset = rgx_oread.BrushRefBlockOffset;
            _penRefOffset = rgx_oread.PenRefBlockOffset;
            _shadowRefOffset = rgx_oread.ShadowRefBlockOffset;
            _fontRefOffset = rgx_oread.FontRefBlockOffset;
            _imageRefOffset = rgx_oread.ImageRefBlockOffset;
            // The last-used indices are not clamped to the list counts here. GetParameter checks
            // the upper bound when it reads them.
            _lastBrushUsed = rgx_oread.LastBrushUsed;
            _lastPenUsed = rgx_oread.LastPenUsed;
            _lastShadowUsed = rgx_oread.LastShadowUsed;
            _lastFontUsed = rgx_oread.LastFontUsed;
            _lastImageUsed = rgx_oread.LastImageUsed;

            // Each record is read in its fixed-size storage form and converted. The header's count
            // fields decide how many records each loop consumes, so the counts written by SaveTo
            // must equal the records it writes.
            for (int i = 0; i < rgx_oread.BrushCount; ++i) {
                _brushes.Add(RGX_BrushDescription.ReadFrom(br).ToBrushDescription());
            }
            for (int i = 0; i < rgx_oread.PenCount; ++i) {
                _pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
            }
            for (int i = 0; i < rgx_oread.ShadowCount; ++i) {
                _shadows.Add(RGX_ShadowDescription.ReadFrom(br).ToShadowDescription());
            }
            for (int i = 0; i < rgx_oread.FontCount; ++i) {
                _fonts.Add(RGX_FontDescription.ReadFrom(br).ToFontDescription());
            }
            for (int i = 0; i < rgx_oread.ImageDataCount; ++i) {
                _images.Add(RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription());
            }
        }


        #region event helper methods

        /// <summary>
        /// Handlers cover geometry, object and element changes on the layer, visibility changes on
        /// the map layer and events fired by this renderer itself. HandleEvents then decides
        /// whether a redraw is needed.
        /// </summary>
        private void RegisterEvents() {
            EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.GeometryChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.LayerElementChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
            // localized event
            EventHub.Register(new EventHub.Listener(HandleEvents), this);
        }

        private void DeregisterEvents() {
            // A single call removes every registration made for this renderer in RegisterEvents.
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// Redraws only while this renderer is the active, visible renderer of an undeleted map
        /// layer. Events for a layer-owned renderer (no map layer) are ignored.
        /// </summary>
        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
            // Each condition rules out a redraw: no map layer, a deleted map layer, a map layer
            // hidden at the current map scale, or another renderer active on that map layer.
            if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this) {
                return;
            }

            RedrawOnEvent(args);
        }
        #endregion

        #region ressources and active rendering properties

        /// <summary>
        /// Saves a memento before changing the value so undo restores the previous index. An
        /// unchanged index writes no undo data.
        /// </summary>
        private void UpdateLastBrush(int newIndex, Transaction ta) {
            if (newIndex == _lastBrushUsed) {
                return;
            }

            ta.SaveObjectMemento(this);
            _lastBrushUsed = newIndex;
        }

        /// <summary>
        /// Same memento-before-change rule as UpdateLastBrush, applied to the pen list's last-used
        /// index.
        /// </summary>
        private void UpdateLastPen(int newIndex, Transaction ta) {
            if (newIndex == _lastPenUsed) {
                return;
            }

            ta.SaveObjectMemento(this);
            _lastPenUsed = newIndex;
        }

        /// <summary>
        /// Same memento-before-change rule, applied to the shadow list's last-used index.
        /// </summary>
        private void UpdateLastShadow(int newIndex, Transaction ta) {
            if (newIndex == _lastShadowUsed) {
                return;
            }

            ta.SaveObjectMemento(this);
            _lastShadowUsed = newIndex;
        }

        /// <summary>
        /// Same memento-before-change rule, applied to the font list's last-used index.
        /// </summary>
        private void UpdateLastFont(int newIndex, Transaction ta) {
            if (newIndex == _lastFontUsed) {
                return;
            }

            ta.SaveObjectMemento(this);
            _lastFontUsed = newIndex;
        }

        /// <summary>
        /// Same memento-before-change rule, applied to the symbol list's last-used index.
        /// </summary>
        private void UpdateLastImage(int newIndex, Transaction ta) {
            if (newIndex == _lastImageUsed) {
                return;
            }

            ta.SaveObjectMemento(this);
            _lastImageUsed = newIndex;
        }
        #endregion

        #endregion

        #region ILayerRenderer related methods

        /// <summary>
        /// Writes the type, the size, the fixed header and then the style records. With export
        /// hints, only used styles are written, so the stored indices shift down.
        /// </summary>
        public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints) {
            // Casting a null hints object gives null, which selects the full output below with
            // every list entry.
            var hints = (ExportHints)exportHints;
            bw.Write(Type);
            // The size comes from GetDataSize with the same hints, so it matches the header and
            // records that follow.
            bw.Write(GetDataSize(exportHints));
            RGX_ObjectRenderer rgx_owrite = new RGX_ObjectRenderer();
            // Without hints every list entry is written and the last-used indices are stored
            // unchanged.
            if (exportHints == null) {
                rgx_owrite.BrushCount = _brushes.Count;
                rgx_owrite.PenCount = _pens.Count;
                rgx_owrite.ShadowCount = _shadows.Count;
                rgx_owrite.FontCount = _fonts.Count;
                rgx_owrite.ImageDataCount = _images.Count;
                rgx_owrite.LastBrushUsed = _lastBrushUsed;
                rgx_owrite.LastPenUsed = _lastPenUsed;
                rgx_owrite.LastShadowUsed = _lastShadowUsed;
                rgx_owrite.LastFontUsed = _lastFontUsed;
                rgx_owrite.LastImageUsed = _lastImageUsed;
            } else {
                // With hints, the counts are the numbers of used indices, which equal the records
                // kept by the skipping loops below.
                rgx_owrite.BrushCount = hints.usedBrushes.Count;
                rgx_owrite.PenCount = hints.usedPens.Count;
                rgx_owrite.ShadowCount = hints.usedShadows.Count;
                rgx_owrite.FontCount = hints.usedFonts.Count;
                rgx_owrite.ImageDataCount = hints.usedImages.Count;
                // Moves the last-used index down once for every unused index at or below it. For
                // example, last = 3 with only {1, 3} used gives 3 - 2 = 1, which is the position
                // of old index 3 in the compacted list.
                rgx_owrite.LastBrushUsed = _lastBrushUsed;
                for (int i = _lastBrushUsed; i >= 0; --i) {
                    if (!hints.usedBrushes.ContainsKey(i)) {
                        rgx_owrite.LastBrushUsed--;
                    }
                }
                rgx_owrite.LastPenUsed = _lastPenUsed;
                for (int i = _lastPenUsed; i >= 0; --i) {
                    if (!hints.usedPens.ContainsKey(i)) {
                        rgx_owrite.LastPenUsed--;
                    }
                }
                rgx_owrite.LastShadowUsed = _lastShadowUsed;
                for (int i = _lastShadowUsed; i >= 0; --i) {
                    if (!hints.usedShadows.ContainsKey(i)) {
                        rgx_owrite.LastShadowUsed--;
                    }
                }
                rgx_owrite.LastFontUsed = _lastFontUsed;
                for (int i = _lastFontUsed; i >= 0; --i) {
                    if (!hints.usedFonts.ContainsKey(i)) {
                        rgx_owrite.LastFontUsed--;
                    }
                }
                rgx_owrite.LastImageUsed = _lastImageUsed;
                for (int i = _lastImageUsed; i >= 0; --i) {
                    if (!hints.usedImages.ContainsKey(i)) {
                        rgx_owrite.LastImageUsed--;
                    }
                }
            }
            // Block offsets are written unchanged in both modes.
            rgx_owrite.BrushRefBlockOffset = _brushRefOffset;
            rgx_owrite.PenRefBlockOffset = _penRefOffset;
            rgx_owrite.ShadowRefBlockOffset = _shadowRefOffset;
            rgx_owrite.FontRefBlockOffset = _fontRefOffset;
            rgx_owrite.KeyBlockOffset = _keyBlockOffset;
            rgx_owrite.ImageRefBlockOffset = _imageRefOffset;
            rgx_owrite.WriteTo(bw);
            // Records are written in ascending index order and unused ones are skipped, so the
            // n-th written record is the n-th used index. ExportBlocks builds its index remapping
            // in the same order.
            for (int i = 0; i < _brushes.Count; ++i) {
                if (hints != null && !hints.usedBrushes.ContainsKey(i)) {
                    continue;
                }
                RGX_BrushDescription rgx_ow = new RGX_BrushDescription(_brushes[i]);
                rgx_ow.WriteTo(bw);
            }
            for (int i = 0; i < _pens.Count; ++i) {
                if (hints != null && !hints.usedPens.ContainsKey(i)) {
                    continue;
                }
                RGX_PenDescription rgx_ow = new RGX_PenDescription(_pens[i]);
                rgx_ow.WriteTo(bw);
            }
            for (int i = 0; i < _shadows.Count; ++i) {
                if (hints != null && !hints.usedShadows.ContainsKey(i)) {
                    continue;
                }
                RGX_ShadowDescription rgx_ow = new RGX_ShadowDescription(_shadows[i]);
                rgx_ow.WriteTo(bw);
            }
            for (int i = 0; i < _fonts.Count; ++i) {
                if (hints != null && !hints.usedFonts.ContainsKey(i)) {
                    continue;
                }
                RGX_FontDescription rgx_ow = new RGX_FontDescription(_fonts[i]);
                rgx_ow.WriteTo(bw);
            }
            for (int i = 0; i < _images.Count; ++i) {
                if (hints != null && !hints.usedImages.ContainsKey(i)) {
                    continue;
                }
                SymbolDescription sd = _images[i];
                // Symbols are bound to a project resource before serialization so that the record
                // can carry a resource key.
                if (!sd.IsBound) {
                    // The bound description is stored back in the list, so later saves and exports
                    // find it already bound.
                    _owner.Project.BindSymbol(ref sd);
                    _images[i] = sd;
                }
                RGX_SymbolDescription rgx_ow = new RGX_SymbolDescription(sd, _owner.Project);
                rgx_ow.WriteTo(bw);
            }

            // Block contents are flushed only on request. Offsets are always written.
            if (saveBlocks) {
                if (_keyBlockOffset >= 0) {
                    _owner.Project.Save(_keyBlockOffset, _owner.Key);
                }
                if (_brushRefOffset >= 0) {
                    _owner.Project.Save(_brushRefOffset, _owner.Key);
                }
                if (_penRefOffset >= 0) {
                    _owner.Project.Save(_penRefOffset, _owner.Key);
                }
                if (_shadowRefOffset >= 0) {
                    _owner.Project.Save(_shadowRefOffset, _owner.Key);
                }
                if (_fontRefOffset >= 0) {
                    _owner.Project.Save(_fontRefOffset, _owner.Key);
                }
                if (_imageRefOffset >= 0) {
                    _owner.Project.Save(_imageRefOffset, _owner.Key);
                }
            }
        }

        /// <summary>
        /// Must count the same records that SaveTo writes for the same hints, because the size is
        /// written ahead of the data.
        /// </summary>
        public unsafe int GetDataSize(object exportHints) {
            var hints = (ExportHints)exportHints;
            // The total is the unmanaged size of the header plus one fixed-size record per written
            // style. For example, with 2 used brushes and 1 of every other style, it is the header
            // plus two brush records plus one pen, shadow, font and symbol record each.
            int sz = sizeof(RGX_ObjectRenderer);
            if (hints != null) {
                sz += sizeof(RGX_BrushDescription) * hints.usedBrushes.Count;
                sz += sizeof(RGX_PenDescription) * hints.usedPens.Count;
                sz += sizeof(RGX_ShadowDescription) * hints.usedShadows.Count;
                sz += sizeof(RGX_FontDescription) * hints.usedFonts.Count;
                sz += sizeof(RGX_SymbolDescription) * hints.usedImages.Count;
            } else {
                sz += sizeof(RGX_BrushDescription) * _brushes.Count;
                sz += sizeof(RGX_PenDescription) * _pens.Count;
                sz += sizeof(RGX_ShadowDescription) * _shadows.Count;
                sz += sizeof(RGX_FontDescription) * _fonts.Count;
                sz += sizeof(RGX_SymbolDescription) * _images.Count;
            }
            return sz;
        }

        // Draws all objects inside the geo box
        public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices) {
            // Layer references may become invalid if blocks are reallocated, thus we
            // check for necessary reallocations at this point
            TestRealloc();

            // Drawing is delegated to the layer together with this renderer's map layer, which is
            // null for a layer-owned renderer.
            _layer.DrawObjectLayer(drawManager, dmBuffer, drawManager.LDC, this._mapLayer, sortedIndices);
        }

        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle) {
            // Forwards to the overload with the layer's current user view.
            DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
        }

        /// <summary>
        /// Selection for this renderer produces no extra drawing.
        /// </summary>
        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle) {
        }

        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible) {
            // Index drawing is delegated to the layer without the TestRealloc step that Draw
            // performs first.
            _layer.DrawObjectLayerIndices(drawManager, dmBuffer, drawManager.LDC, _mapLayer, mapping, visible);
        }

        // Die Routine lässt eine Aktion für alle Objekte durchführen, die im Layout-Rechteck liegen

        public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects) {
            // The layer walks its own objects for the action; this renderer only passes its map
            // layer and the draw context.
            _layer.ObjectLayerForEachObjectInsideRegion(drawManager, dmBuffer, drawManager.LDC, _mapLayer, action, testInvisibleObjects);
        }
        #endregion


        #region IBackendRenderer interface implementation

        /// <summary>
        /// A negative value unlinks the renderer from write-back. The XML constructors and
        /// CreateXml with saveBlocks set it to 1.
        /// </summary>
        public long WriteBackInternalOffset { get { return _writeBackInternalOffset; } set { _writeBackInternalOffset = value; } }

        /// <summary>
        /// Discards unsaved block changes for every existing block and then disposes. The renderer
        /// cannot be used afterwards.
        /// </summary>
        public void Revert() {
            // The block reverts run before Dispose. Dispose clears the lists but leaves the offset
            // fields unchanged.
            if (_keyBlockOffset >= 0) {
                _owner.Project.Revert(_keyBlockOffset, _owner.Key);
            }
            if (_penRefOffset >= 0) {
                _owner.Project.Revert(_penRefOffset, _owner.Key);
            }
            if (_brushRefOffset >= 0) {
                _owner.Project.Revert(_brushRefOffset, _owner.Key);
            }
            if (_shadowRefOffset >= 0) {
                _owner.Project.Revert(_shadowRefOffset, _owner.Key);
            }
            if (_fontRefOffset >= 0) {
                _owner.Project.Revert(_fontRefOffset, _owner.Key);
            }
            if (_imageRefOffset >= 0) {
                _owner.Project.Revert(_imageRefOffset, _owner.Key);
            }
            Dispose();
        }

        public bool AllowLabel(int unsortedObjectIndex) {
            // Objects handled by this renderer never allow labels.
            return false;
        }

        // Returns the label coordinates
        public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint) {
            // The label point is projected into map coordinates and then transformed to layout
            // coordinates. The int casts truncate fractional parts, and the alignment argument is
            // left unchanged.
            PointF p = tf.ApplyForward(proj.Project(labelPoint));      // 'forward' = from map area to screen layout
            return new Point((int)p.X, (int)p.Y);
        }

        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList) {
            // Starts as an inverted, empty rectangle so the first combined object rectangle
            // replaces it.
            var rect = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
            int[] cloneKeyList;
            // A null key list applies no key filter, so every object that passes the other tests
            // counts.
            if (keyList == null) {
                cloneKeyList = null;
            } else {
                // Sorts a copy so BinarySearch can be used without reordering the caller's array.
                cloneKeyList = (int[])keyList.Clone();
                Array.Sort(cloneKeyList);
            }
            Map map = skinItem.Map as Map;
            Transformation t = map.Transformation;
            IProjection proj = map.Projection;
            // The loop walks physical, unsorted slots, so deleted and grouped slots are filtered
            // out explicitly.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                if (_layer.IsDeletedOrGrouped_Impl(i)) {
                    continue;
                }
                // With onlySelected, selection alone decides. Map layer visibility is not checked
                // in that case.
                if (onlySelected && !ulv.IsSelected_Unsorted(i)) {
                    continue;
                }
                // Without onlySelected, only objects visible on the map layer count toward the
                // fit.
                if (!onlySelected && !_mapLayer.IsObjectVisible_Impl(i)) {
                    continue;
                }
                // BinarySearch returns a negative value when the object's key is absent from the
                // sorted copy, which skips the object.
                if (cloneKeyList != null && Array.BinarySearch(cloneKeyList, _layer.UnsortedIndexToKey_Impl(i)) < 0) {
                    continue;
                }
                // GetElement takes a sorted index, so the unsorted slot is converted first.
                int sortedIndex = _layer.UnsortedIndexToSortedIndex_Impl(i);
                var le = _layer.GetElement(sortedIndex);
                RectF orect = le.GetMapRectangle(proj);
                // The element's map rectangle is projected and then transformed forward, so the
                // combined result is in layout units.
                RectF jrect = t.ApplyForward(orect, true);
                rect = rect.CombineL(jrect);
            }

            // Grows the fit by the largest pen and shadow overhang. The signs follow the offset
            // rectangle, whose Left and Bottom are negative or zero.
            RECTANGLE maxDrawExtent = GetMaxDrawOffset(skinItem, t, proj, map.CentralPoint);

            // For example, a single pen below 3 units, raised to 3, and no shadows give an extent
            // of Left -3, Top 3, Right 3, Bottom -3. The rectangle then grows by 3 on every side:
            // Left - 3, Right + 3, Top + 3, Bottom - 3.
            rect.Left -= maxDrawExtent.Right;
            rect.Right -= maxDrawExtent.Left;
            rect.Top -= maxDrawExtent.Bottom;
            rect.Bottom -= maxDrawExtent.Top;

            return rect;
        }

        /// <summary>
        /// Returns how far shadows can reach beyond an object at the current scale. Non-fixed
        /// offsets are scaled by the geometric mean of the axis scales and clamped to [MinOffset,
        /// MaxOffset] by length, keeping their direction.
        /// </summary>
        private RECTANGLE GetMaxDrawOffset_Shadows(Transformation transf, IProjection proj, Point refPoint) {
            _owner.ReadLock();
            // All four bounds start at 0, so a renderer without shadows adds no margin, and each
            // bound only moves outward.
            RECTANGLE rect = new RECTANGLE(0, 0, 0, 0);

            // For example, a layout-fixed offset of (4, -2) gives Left -4 and Bottom -2, which
            // GetFitRectangle turns into 4 more on the right and 2 more at the top.
            foreach (ShadowDescription sd in _shadows) {
                PointF offs = sd.Offset;                            // deviation in layout measures
                if (sd.Fixation == SizeFixationType.Geo) {  // adjustable measures
                    // For example, scale factors 4 and 1 give sqrt(4) = 2, so an offset of (3, 4)
                    // becomes (6, 8) with length 10.
                    offs.X *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    offs.Y *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    double offsSize = Math.Sqrt(offs.X * offs.X + offs.Y * offs.Y);         // euklidic distance
                    // A zero-length offset is left as it is, which also keeps the divisions below
                    // from dividing by zero.
                    if (offsSize > 0) {
                        // Both limits are compared with the length measured before any rescaling.
                        // For example, MaxOffset 8 with the length 10 from (6, 8) scales by 0.8,
                        // giving (4.8, 6.4).
                        if (offsSize < sd.MinOffset) {       // size < limit
                            offs.X *= (float)(sd.MinOffset / offsSize) ;   // size = limit
                            offs.Y *= (float)(sd.MinOffset / offsSize) ;
                        }
                        if (offsSize > sd.MaxOffset) {        // size > limit
                            offs.X *= (float)(sd.MaxOffset / offsSize);   // size = limit
                            offs.Y *= (float)(sd.MaxOffset / offsSize);
                        }
                    }
                }
                // A positive X offset extends the left bound and a non-positive one extends the
                // right bound. This mirrors the subtraction in GetFitRectangle.
                if (offs.X > 0) {
                    rect.Left = Math.Min(rect.Left, (int)(-offs.X));
                } else {
                    rect.Right = Math.Max(rect.Right, (int)(-offs.X));
                }
                // Y is not negated: a positive Y offset moves the shadow down (the layout's Y
                // points up), so it goes to Top, which GetFitRectangle subtracts from the bottom.
                if (offs.Y > 0) {
                    rect.Top = Math.Max(rect.Top, (int)offs.Y);
                } else {
                    rect.Bottom = Math.Min(rect.Bottom, (int)offs.Y);
                }
            }

            return rect;
        }

        /// <summary>
        /// Returns pen overhang. It works on a clone because NormalizeSize changes the description,
        /// and the stored pen must stay as it is.
        /// </summary>
        private RECTANGLE GetMaxDrawOffset_Pens(Transformation transf, IProjection proj, Point refPoint) {
            _owner.ReadLock();
            RECTANGLE rect = new RECTANGLE(0, 0, 0, 0);

            // Every pen in the list counts, whether or not an object uses it, so the margin covers
            // the widest pen available.
            foreach (PenDescription pd in _pens) {
                PenDescription pen = pd.Clone();
                pen.NormalizeSize();
                float sz = pen.Size;                    // size measure in layout/fixed
                if (pen.Fixation == SizeFixationType.Geo) {  // adjustable measures
                    // For example, scale factors 9 and 1 give a factor of 3, so a pen of size 2
                    // becomes 6 before the MinSize and MaxSize clamp.
                    sz *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    if (sz < pen.MinSize) {       // size < limit
                        sz = pen.MinSize;   // size = limit
                    }
                    if (sz > pen.MaxSize) {        // size > limit
                        sz = pen.MaxSize;   // size = limit
                    }
                }
                // Enforces at least 3 units of margin so thin lines are not clipped.
                if (sz < 3) {
                    sz = 3;
                }
                // The pen's extent is symmetric around the object, from -sz to +sz on both axes,
                // and CombineL merges it into the running result across all pens.
                rect = rect.CombineL(new RECTANGLE((int)-sz, (int)sz, (int)sz, (int)-sz));
            }

            return rect;
        }

        // returns maximum drawing offsets
        // since we cannot handle changing shadow sizes with varying map scales (computation time is too high!), we have to predict maximum offset values per scale base
        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint) {
            // Pen and shadow extents are added side by side rather than merged, so the margin
            // covers a wide outline together with its shadow offset.
            RECTANGLE shadow = GetMaxDrawOffset_Pens(transf, proj, refPoint);
            RECTANGLE pen = GetMaxDrawOffset_Shadows(transf, proj, refPoint);
            return new RECTANGLE(shadow.Left + pen.Left, shadow.Top + pen.Top, shadow.Right + pen.Right, shadow.Bottom + pen.Bottom);
        }

        /// <summary>
        /// Bare instance for CreateCopy. The caller fills the lists and offsets.
        /// </summary>
        private ObjectRenderer(MapLayer ml) {
            // The lists stay null and the block offsets stay 0 here. CreateCopy assigns every
            // list, offset and last-used index before it returns the instance.
            _disposed = false;
            _layer = (Layer)ml.Layer;
            _mapLayer = ml;
            _owner = (Layout)ml.Map.Layout;
            _projectID = _owner.Project.ID;
            _writeBackInternalOffset = -1;          // not linked to XML
        }

        /// <summary>
        /// Copies the lists and allocates new blocks in the target layout's project, copying each
        /// block's content without its header.
        /// </summary>
        public unsafe IBackendRenderer CreateCopy(IMapLayer forMapLayer) {
            // The copy belongs to the target map layer. Its blocks go into the project of that
            // map's layout, which may differ from this renderer's project.
            var copy = new ObjectRenderer((MapLayer)forMapLayer);
            // Only pens are cloned per item, because they carry mutable attributes. The other
            // descriptions are shared with this renderer as list items.
            copy._brushes = new List<BrushDescription>(_brushes);
            copy._pens = new List<PenDescription>();
            foreach (PenDescription pen in _pens) {    // need cloning because of mutable object attributes
                copy._pens.Add(pen.Clone());
            }
            copy._shadows = new List<ShadowDescription>(_shadows);
            copy._fonts = new List<FontDescription>(_fonts);
            copy._images = new List<SymbolDescription>(_images);
            // An absent source block stays absent in the copy, marked with -1.
            if (_keyBlockOffset < 0) {
                copy._keyBlockOffset = -1;
            } else {
                // The target block gets the full source size, and only the bytes after the header
                // are copied, so slot count and contents match while the target keeps the header
                // written by AllocateBlock.
                long gcs = _owner.Project.GetBlockSize(_keyBlockOffset);
                copy._keyBlockOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_keyBlockOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._keyBlockOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                // Each copied block is saved in the target project directly after its contents are
                // copied.
                copy._owner.Project.Save(copy._keyBlockOffset, copy._owner.Key);
            }
            if (_brushRefOffset < 0) {
                copy._brushRefOffset = -1;
            } else {
                long gcs = _owner.Project.GetBlockSize(_brushRefOffset);
                copy._brushRefOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_brushRefOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._brushRefOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                copy._owner.Project.Save(copy._brushRefOffset, copy._owner.Key);
            }
            if (_penRefOffset < 0) {
                copy._penRefOffset = -1;
            } else {
                long gcs = _owner.Project.GetBlockSize(_penRefOffset);
                copy._penRefOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_penRefOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._penRefOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                copy._owner.Project.Save(copy._penRefOffset, copy._owner.Key);
            }
            if (_shadowRefOffset < 0) {
                copy._shadowRefOffset = -1;
            } else {
                long gcs = _owner.Project.GetBlockSize(_shadowRefOffset);
                copy._shadowRefOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_shadowRefOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._shadowRefOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                copy._owner.Project.Save(copy._shadowRefOffset, copy._owner.Key);
            }
            if (_fontRefOffset < 0) {
                copy._fontRefOffset = -1;
            } else {
                long gcs = _owner.Project.GetBlockSize(_fontRefOffset);
                copy._fontRefOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_fontRefOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._fontRefOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                copy._owner.Project.Save(copy._fontRefOffset, copy._owner.Key);
            }
            if (_imageRefOffset < 0) {
                copy._imageRefOffset = -1;
            } else {
                long gcs = _owner.Project.GetBlockSize(_imageRefOffset);
                copy._imageRefOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(forMapLayer.Map.Layout.Key), gcs);
                _owner.Project.CopyBlockTo(_imageRefOffset, sizeof(RGX_BlockHeader), (Project)copy._owner.Project, copy._imageRefOffset, sizeof(RGX_BlockHeader), gcs - sizeof(RGX_BlockHeader),
                                           false, _owner.Key, copy._owner.Key);
                copy._owner.Project.Save(copy._imageRefOffset, copy._owner.Key);
            }
            // The last-used indices carry over unchanged, because the lists were copied in the
            // same order.
            copy._lastBrushUsed = _lastBrushUsed;
            copy._lastPenUsed = _lastPenUsed;
            copy._lastShadowUsed = _lastShadowUsed;
            copy._lastFontUsed = _lastFontUsed;
            copy._lastImageUsed = _lastImageUsed;
            return copy;
        }

        // Corrects the fixation attributes of pens, symbols and fonts that change between layer elements and layout elements
        public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta) {
            // update pens
            if (_pens != null) {
                // A memento is saved before each converted item, so undo restores the original
                // sizes and fixation. Items that already have the wanted fixation are left
                // untouched and log nothing.
                for (int i = 0; i < _pens.Count; i++) {
                    PenDescription p = _pens[i];
                    if (pensAreLayout) {
                        if (p.Fixation != SizeFixationType.Layout) {            // fixed to physical layout size -> adjust
                            ta.SaveObjectMemento(this);
                            // The size is converted from geo units to layout units. MinSize and
                            // MaxSize are not changed for layout-fixed pens.
                            p.Size = (float)_mapLayer.Map.GeoToLayout(p.Size);
                            p.Fixation = SizeFixationType.Layout;
                            _pens[i] = p;
                        }
                    } else {                                                // we need an adjustable description
                        if (p.Fixation != SizeFixationType.Geo) {
                            ta.SaveObjectMemento(this);
                            // The min and max sizes are widened to include the current size, so
                            // the later clamp in GetMaxDrawOffset_Pens cannot shrink the converted
                            // pen.
                            p.MinSize = Math.Min(p.MinSize, p.Size);
                            p.MaxSize = Math.Max(p.MaxSize, p.Size);
                            p.Size = (float)_mapLayer.Map.LayoutToGeo(p.Size) ;
                            p.Fixation = SizeFixationType.Geo;
                            _pens[i] = p;
                        }
                    }
                }
            }

            // update shadows
            if (_shadows != null) {
                for (int i = 0; i < _shadows.Count; i++) {
                    ShadowDescription s = _shadows[i];
                    // Shadows follow the symbol flag, not a flag of their own.
                    if (symbolsAreLayout) {
                        if (s.Fixation != SizeFixationType.Layout) {            // fixed to physical layout size -> adjust
                            ta.SaveObjectMemento(this);
                            // Both offset components are converted separately, so the shadow keeps
                            // its direction and only its length changes units.
                            s.Offset = new PointF((float)_mapLayer.Map.GeoToLayout(s.Offset.X), (float)_mapLayer.Map.GeoToLayout(s.Offset.Y));
                            s.Fixation = SizeFixationType.Layout;
                            _shadows[i] = s;
                        }
                    } else {                                                // we need an adjustable description
                        if (s.Fixation != SizeFixationType.Geo) {
                            ta.SaveObjectMemento(this);
                            s.Offset = new PointF((float)_mapLayer.Map.LayoutToGeo(s.Offset.X), (float)_mapLayer.Map.LayoutToGeo(s.Offset.Y));
                            s.Fixation = SizeFixationType.Geo;
                            _shadows[i] = s;
                        }
                    }
                }
            }

            // update fonts
            if (_fonts != null) {
                for (int i = 0; i < _fonts.Count; i++) {
                    FontDescription f = _fonts[i];
                    // Fonts follow the same rules as pens, including widening MinSize and MaxSize
                    // around the current size before converting to geo units.
                    if (fontsAreLayout) {
                        if (f.Fixation != SizeFixationType.Layout) {            // fixed to physical layout size -> adjust
                            ta.SaveObjectMemento(this);
                            f.Size = (float)_mapLayer.Map.GeoToLayout(f.Size);
                            f.Fixation = SizeFixationType.Layout;
                            _fonts[i] = f;
                        }
                    } else {                                                // we need an adjustable description
                        if (f.Fixation != SizeFixationType.Geo) {
                            ta.SaveObjectMemento(this);
                            f.MinSize = Math.Min(f.MinSize, f.Size);
                            f.MaxSize = Math.Max(f.MaxSize, f.Size);
                            f.Size = (float)_mapLayer.Map.LayoutToGeo(f.Size);
                            f.Fixation = SizeFixationType.Geo;
                            _fonts[i] = f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No legend is produced. The legend properties below return fixed values and their setters
        /// ignore the value given.
        /// </summary>
        public bool LegendUpdate() {
            return false;
        }

        public bool AdjustLegendAutomatically { get { return false; } set { } }

        public bool ShowLegendObjectCount { get { return false; } set { } }

        public string LegendTitle { get { return null; } set { } }

        public string LegendSubtitle { get { return null; } set { } }

        public int LegendColumns { get { return 0; } set { } }

        public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale) {
            return null;
        }

        public IProjectMember Owner {
            get {
                return _owner;
            }
        }


        /// <summary>
        /// Keys without the _I suffix take a sorted index and convert it to unsorted. Keys with _I
        /// take an unsorted index directly. LAST_* keys return the default style when the index is
        /// outside the list.
        /// </summary>
        public object GetParameter(string paramKey, params object[] keys) {
            // The disposal check runs before a transaction is opened, so a disposed renderer
            // starts no transaction.
            if (_disposed) {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            // The transaction is opened without a name. Every return inside the switch passes
            // through the finally block that commits it.
            var ta = _owner.StartAndGetTransaction(null);
            try {
                _owner.ReadLock(ta);
                switch (paramKey) {
                    case "BRUSH":
                        // The cast throws if the key is not a boxed int. The catch then rolls back
                        // before rethrowing.
                        int brush_uidx = (int)keys[0];
                        _layer.ReadLock(ta);
                        // The caller's index is a sorted index and the blocks are indexed by
                        // unsorted slot. For example, if sorted index 0 maps to unsorted slot 5,
                        // slot 5 of each block is read, and the element fallback also uses slot 5.
                        brush_uidx = _layer.GetUnsortedObjectIndex(brush_uidx);
                        int brush_idx = GetBrushIndex(brush_uidx);
                        // A -1 from a key mismatch or an unset slot makes GetBrushDescription fall
                        // back to the element's brush or the default brush.
                        return GetBrushDescription(brush_idx, brush_uidx);
                    case "BRUSH_I":
                        // No layer read lock is taken on this path, because no sorted-to-unsorted
                        // conversion runs.
                        int brush_oid = (int)keys[0];
                        int brush_tidx = GetBrushIndex(brush_oid);
                        return GetBrushDescription(brush_tidx, brush_oid);
                    case "PEN":
                        int pen_uidx = (int)keys[0];
                        _layer.ReadLock(ta);
                        pen_uidx = _layer.GetUnsortedObjectIndex(pen_uidx);
                        int pen_idx = GetPenIndex(pen_uidx);
                        return GetPenDescription(pen_idx, pen_uidx);
                    case "PEN_I":
                        int pen_oid = (int)keys[0];
                        int pen_tidx = GetPenIndex(pen_oid);
                        return GetPenDescription(pen_tidx, pen_oid);
                    case "SHADOW":
                        int shadow_uidx = (int)keys[0];
                        _layer.ReadLock(ta);
                        shadow_uidx = _layer.GetUnsortedObjectIndex(shadow_uidx);
                        int shadow_idx = GetShadowIndex(shadow_uidx);
                        return GetShadowDescription(shadow_idx, shadow_uidx);
                    case "SHADOW_I":
                        int shadow_oid = (int)keys[0];
                        int shadow_tidx = GetShadowIndex(shadow_oid);
                        return GetShadowDescription(shadow_tidx, shadow_oid);
                    case "FONT":
                        int font_uidx = (int)keys[0];
                        _layer.ReadLock(ta);
                        font_uidx = _layer.GetUnsortedObjectIndex(font_uidx);
                        int font_idx = GetFontIndex(font_uidx);
                        return GetFontDescription(font_idx, font_uidx);
                    case "FONT_I":
                        int font_oid = (int)keys[0];
                        int font_tidx = GetFontIndex(font_oid);
                        return GetFontDescription(font_tidx, font_oid);
                    case "SYMBOL":
                    case "IMAGE":
                        int image_uidx = (int)keys[0];
                        _layer.ReadLock(ta);
                        image_uidx = _layer.GetUnsortedObjectIndex(image_uidx);
                        int image_idx = GetImageIndex(image_uidx);
                        return GetSymbolDescription(image_idx, image_uidx);
                    case "SYMBOL_I":
                    case "IMAGE_I":
                        int image_oid = (int)keys[0];
                        int image_tidx = GetImageIndex(image_oid);
                        return GetSymbolDescription(image_tidx, image_oid);
                    case "LAST_BRUSH_USED":
                        // An index past the end, for example 4 with 3 brushes, returns a new
                        // default brush instead of throwing.
                        if (_lastBrushUsed < _brushes.Count) {
                            return _brushes[_lastBrushUsed];
                        }
                        return BrushDescription.CreateDefault();
                    case "LAST_PEN_USED":
                        if (_lastPenUsed < _pens.Count) {
                            return _pens[_lastPenUsed];
                        }
                        return PenDescription.CreateDefault();
                    case "LAST_SHADOW_USED":
                        if (_lastShadowUsed < _shadows.Count) {
                            return _shadows[_lastShadowUsed];
                        }
                        return ShadowDescription.CreateDefault();
                    case "LAST_FONT_USED":
                        if (_lastFontUsed < _fonts.Count) {
                            return _fonts[_lastFontUsed];
                        }
                        return FontDescription.CreateDefault();
                    case "LAST_IMAGE_USED":
                    case "LAST_SYMBOL_USED":
                        if (_lastImageUsed < _images.Count) {
                            return _images[_lastImageUsed];
                        }
                        return SymbolDescription.CreateDefault();
                    default:
                        return null;            // kein bekanntes Attribut
                }
            } catch {
                _owner.RollbackTransaction();
                throw;
            } finally {
                // Runs after a rollback as well, because it sits in finally.
                _owner.CommitTransaction();
            }
        }

        public void RedrawOnEvent(object[] args) {
            // Invalidates the whole map area. It does not compute the affected object range.
            _mapLayer.AddRedrawRectangle(new RectF(Single.NegativeInfinity, Single.PositiveInfinity, Single.PositiveInfinity, Single.NegativeInfinity), false);
        }

        /// <summary>
        /// Frees every block, sets its offset to -1 so nothing later writes to freed space, and
        /// then disposes.
        /// </summary>
        public void Destroy() {
            if (_keyBlockOffset >= 0) {
                _owner.Project.DeallocateBlock(_keyBlockOffset);
                _keyBlockOffset = -1;
            }
            if (_penRefOffset >= 0) {
                _owner.Project.DeallocateBlock(_penRefOffset);
                _penRefOffset = -1;
            }
            if (_brushRefOffset >= 0) {
                _owner.Project.DeallocateBlock(_brushRefOffset);
                _brushRefOffset = -1;
            }
            if (_shadowRefOffset >= 0) {
                _owner.Project.DeallocateBlock(_shadowRefOffset);
                _shadowRefOffset = -1;
            }
            if (_fontRefOffset >= 0) {
                _owner.Project.DeallocateBlock(_fontRefOffset);
                _fontRefOffset = -1;
            }
            if (_imageRefOffset >= 0) {
                _owner.Project.DeallocateBlock(_imageRefOffset);
                _imageRefOffset = -1;
            }
            Dispose();
        }

        /// <summary>
        /// Index -3 formats all objects, -2 formats the selection, and 0 or more formats one
        /// object. Negative indices skip the sorted-to-unsorted conversion so these codes survive.
        /// A third parameter limits which attributes change. Without it, all attributes change.
        /// </summary>
        public void SetParameter(string paramKey, params object[] parameters) {
            if (_disposed) {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            // All undo data written by the Set methods below is logged under this named
            // transaction, so one format call is undone as one unit.
            var ta = _owner.StartAndGetTransaction("TA_FormatObject");
            try {
                _owner.WriteLock(ta);
                int uidx;
                switch (paramKey) {
                    case "BRUSH":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        uidx = (int)parameters[0];
                        // Only non-negative indices are converted; -2 and -3 pass through
                        // unchanged as the selection and all-objects codes.
                        if (uidx >= 0) {
                            uidx = _layer.GetUnsortedObjectIndex(uidx);
                        }
                        // A third parameter must be of the matching UpdateFlags type. Otherwise
                        // the cast throws and the catch rolls the transaction back before
                        // rethrowing.
                        if (parameters.Length > 2) {
                            SetBrush(uidx, (BrushDescription)parameters[1], (BrushDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetBrush(uidx, (BrushDescription)parameters[1], BrushDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "BRUSH_I":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        if (parameters.Length > 2) {
                            SetBrush((int)parameters[0], (BrushDescription)parameters[1], (BrushDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetBrush((int)parameters[0], (BrushDescription)parameters[1], BrushDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "PEN":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        uidx = (int)parameters[0];
                        if (uidx >= 0) {
                            uidx = _layer.GetUnsortedObjectIndex(uidx);
                        }
                        if (parameters.Length > 2) {
                            SetPen(uidx, (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetPen(uidx, (PenDescription)parameters[1], PenDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "PEN_I":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        if (parameters.Length > 2) {
                            SetPen((int)parameters[0], (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetPen((int)parameters[0], (PenDescription)parameters[1], PenDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "SHADOW":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        uidx = (int)parameters[0];
                        if (uidx >= 0) {
                            uidx = _layer.GetUnsortedObjectIndex(uidx);
                        }
                        if (parameters.Length > 2) {
                            SetShadow(uidx, (ShadowDescription)parameters[1], (ShadowDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetShadow(uidx, (ShadowDescription)parameters[1], ShadowDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "SHADOW_I":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        if (parameters.Length > 2) {
                            SetShadow((int)parameters[0], (ShadowDescription)parameters[1], (ShadowDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetShadow((int)parameters[0], (ShadowDescription)parameters[1], ShadowDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "FONT":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        uidx = (int)parameters[0];
                        if (uidx >= 0) {
                            uidx = _layer.GetUnsortedObjectIndex(uidx);
                        }
                        if (parameters.Length > 2) {
                            SetFont(uidx, (FontDescription)parameters[1], (FontDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetFont(uidx, (FontDescription)parameters[1], FontDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "FONT_I":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        if (parameters.Length > 2) {
                            SetFont((int)parameters[0], (FontDescription)parameters[1], (FontDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetFont((int)parameters[0], (FontDescription)parameters[1], FontDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "IMAGE":
                    case "SYMBOL":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        uidx = (int)parameters[0];
                        if (uidx >= 0) {
                            uidx = _layer.GetUnsortedObjectIndex(uidx);
                        }
                        // The caller's symbol object is changed before storing, so the stored
                        // entry and the caller's value get the forced size, fixation and hot spot.
                        var sym = (SymbolDescription)parameters[1];
                        // Symbols are always stored with zero size, symbol-fixed scaling and a
                        // centered hot spot of (50, 50), whatever the caller passed. The
                        // SymbolDescription is changed in place as passed.
                        sym.Size = sym.MinSize = sym.MaxSize = 0;
                        sym.Fixation = SizeFixationType.Geo;
                        sym.HotSpot = new PointF(50, 50);
                        if (parameters.Length > 2) {
                            SetSymbol(uidx, sym, (SymbolDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetSymbol(uidx, sym, SymbolDescription.UpdateFlags.All, ta);
                        }
                        break;
                    case "IMAGE_I":
                    case "SYMBOL_I":
                        // einzelnes Objekt formatieren? (Index "< 0"?)
                        var symi = (SymbolDescription)parameters[1];
                        symi.Size = symi.MinSize = symi.MaxSize = 0;
                        symi.Fixation = SizeFixationType.Geo;
                        symi.HotSpot = new PointF(50, 50);
                        if (parameters.Length > 2) {
                            SetSymbol((int)parameters[0], symi, (SymbolDescription.UpdateFlags)parameters[2], ta);
                        } else {
                            SetSymbol((int)parameters[0], symi, SymbolDescription.UpdateFlags.All, ta);
                        }
                        break;
                    default:
                        break;          // kein bekanntes Attribut
                }
            } catch {
                _owner.RollbackTransaction();
                throw;
            } finally {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Claims the slot for the object's current key. When the key changes, all five style slots
        /// are reset to -1 so entries left by a different object are not reused. Each write is
        /// logged for undo first.
        /// </summary>
        private unsafe void UpdateKey(int unsortedIndex, Transaction ta) {
            // The slot offset is the same in all six blocks: header size plus 4 bytes per unsorted
            // index. For example, index 7 is at header + 28.
            long blockOffset = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);            // positionieren
            // A stored key equal to the object's key means the slot already belongs to this
            // object, and nothing is written or logged.
            int keyvalue = _owner.Project.ReadInt(_keyBlockOffset, blockOffset, _owner.Key);
            int realkeyvalue = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
            if (keyvalue == realkeyvalue) {
                return;
            }
            // Each raw undo entry records a block code instead of an offset, so undo resolves the
            // block through GetBaseOffset even after TestRealloc has moved it.
            ta.SaveRawUndoData(this, BLOCKCODE_KEYS, _keyBlockOffset, blockOffset, 4);
            _owner.Project.WriteInt(_keyBlockOffset, blockOffset, realkeyvalue, _owner.Key);
            ta.SaveRawUndoData(this, BLOCKCODE_BRUSHIDS, _brushRefOffset, blockOffset, 4);
            // The style slots are cleared to -1, so every style the caller does not set afterwards
            // falls back to the element's own style.
            _owner.Project.WriteInt(_brushRefOffset, blockOffset, -1, _owner.Key);
            ta.SaveRawUndoData(this, BLOCKCODE_PENIDS, _penRefOffset, blockOffset, 4);
            _owner.Project.WriteInt(_penRefOffset, blockOffset, -1, _owner.Key);
            ta.SaveRawUndoData(this, BLOCKCODE_SHADOWIDS, _shadowRefOffset, blockOffset, 4);
            _owner.Project.WriteInt(_shadowRefOffset, blockOffset, -1, _owner.Key);
            ta.SaveRawUndoData(this, BLOCKCODE_FONTIDS, _fontRefOffset, blockOffset, 4);
            _owner.Project.WriteInt(_fontRefOffset, blockOffset, -1, _owner.Key);
            ta.SaveRawUndoData(this, BLOCKCODE_IMAGEIDS, _imageRefOffset, blockOffset, 4);
            _owner.Project.WriteInt(_imageRefOffset, blockOffset, -1, _owner.Key);
        }

        /// <summary>
        /// Takes the renderer lock and, for an XML-stored owner, pushes any moved block offsets
        /// into the XML immediately.
        /// </summary>
        private void TestRealloc() {
            // The lock spans both the block size checks and the XML offset update, so another
            // thread cannot see moved blocks before their offsets are published.
            ThreadSync.Enter(this);
            try {
                // The overload fills this dictionary with one XPath-to-offset entry per moved
                // block when the renderer is linked for write-back.
                Dictionary<string, long> updates = new Dictionary<string, long>();
                TestRealloc(updates);
                // Binary-stored owners are patched inside the overload, so this XML update runs
                // only for XML storage.
                if (updates.Count > 0 && _writeBackInternalOffset >= 0 && _owner.StoredInXml) {
                    _owner.Project.UpdateXmlOffsets(_owner.DataOffset, _owner.Key, updates);
                }
            } finally {
                ThreadSync.Exit(this);
            }
        }

        // tests for insufficient block sizes after object store. Increases the block's size and updates the referencing XML
        // in this case, the internal block hosting _writeBackInternal will not be rewritten, since after the synchronization
        // call from _owner, ObjectRenderer.WriteBack(), renderer has already been rewritten, but the reference being updated
        // later on by _owner...
        public unsafe void TestRealloc(Dictionary<string, long> updates) {
            ThreadSync.Enter(this);
            try {
                // gcs is the minimum size needed. The new size, gcs2, adds 1024 bytes of slack so
                // growth by a few objects does not reallocate every time.
                long gcs = 4 * ((long)_layer.ObjectCountHint) + sizeof(RGX_BlockHeader);
                // For example, a hint of 100 needs 400 bytes plus the header. If the block is
                // smaller, it grows to 400 + 1024 = 1424 bytes, giving (1424 - header) / 4 slots.
                long gcs2 = 4 * ((long)_layer.ObjectCountHint) + 1024;
                Project project = (Project)_owner.Project;
                bool somethingToWriteBack = false;
                if (_keyBlockOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_keyBlockOffset);
                    if (sz < gcs) {
                        // ReallocateBlock may return a different offset, so the field is replaced
                        // and the move is flagged for write-back.
                        _keyBlockOffset = project.ReallocateBlock(_keyBlockOffset, gcs2, true);
                        // Only slots beyond the old end are set to -1. Existing entries are
                        // preserved across the reallocation.
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        // Slot counts before and after the growth decide the range that is set to
                        // -1 below.
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        _layer.ReadLock();
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_keyBlockOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        // Only the newly initialized range is saved, from the old slot end to the
                        // new one.
                        project.Save(_keyBlockOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            // A linked renderer records the moved offset under the XPath of its
                            // objectKeys element, and the caller applies it to the XML.
                            updates[XmlTools.CreateDataBlockXPath(this, "objectKeys")] = _keyBlockOffset;
                        }
                    }
                }
                // The reference blocks go through the same grow, initialize and record steps as
                // the key block, each under its own XPath name.
                if (_brushRefOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_brushRefOffset);
                    if (sz < gcs) {
                        _brushRefOffset = project.ReallocateBlock(_brushRefOffset, gcs2, true);
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_brushRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        project.Save(_brushRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            updates[XmlTools.CreateDataBlockXPath(this, "brushes")] = _brushRefOffset;
                        }
                    }
                }
                if (_penRefOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_penRefOffset);
                    if (sz < gcs) {
                        _penRefOffset = project.ReallocateBlock(_penRefOffset, gcs2, true);
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_penRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        project.Save(_penRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            updates[XmlTools.CreateDataBlockXPath(this, "pens")] = _penRefOffset;
                        }
                    }
                }
                if (_shadowRefOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_shadowRefOffset);
                    if (sz < gcs) {
                        _shadowRefOffset = project.ReallocateBlock(_shadowRefOffset, gcs2, true);
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_shadowRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        project.Save(_shadowRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            updates[XmlTools.CreateDataBlockXPath(this, "shadows")] = _shadowRefOffset;
                        }
                    }
                }
                if (_fontRefOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_fontRefOffset);
                    if (sz < gcs) {
                        _fontRefOffset = project.ReallocateBlock(_fontRefOffset, gcs2, true);
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_fontRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        project.Save(_fontRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            updates[XmlTools.CreateDataBlockXPath(this, "fonts")] = _fontRefOffset;
                        }
                    }
                }
                if (_imageRefOffset >= 0) {
                    long sz = _owner.Project.GetBlockSize(_imageRefOffset);
                    if (sz < gcs) {
                        _imageRefOffset = project.ReallocateBlock(_imageRefOffset, gcs2, true);
                        int oldc = (int)((sz - sizeof(RGX_BlockHeader)) / 4);
                        int newc = (int)((gcs2 - sizeof(RGX_BlockHeader)) / 4);
                        for (int i = oldc; i < newc; ++i) {
                            project.WriteInt(_imageRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * i), -1, _owner.Key);
                        }
                        project.Save(_imageRefOffset, (long)(sizeof(RGX_BlockHeader) + 4 * oldc), 4 * (newc - oldc), _owner.Key);
                        somethingToWriteBack = true;
                        if (_writeBackInternalOffset >= 0) {
                            updates[XmlTools.CreateDataBlockXPath(this, "symbols")] = _imageRefOffset;
                        }
                    }
                }
                // For binary storage, the offsets in the saved record are patched in place. The
                // header is read first so the fields not changed here keep their values.
                if (somethingToWriteBack && _writeBackInternalOffset >= 0 && !_owner.StoredInXml) {
                    // neu einschreiben
                    RGX_ObjectRenderer rgx_or;

                    // The renderer's header sits at _writeBackInternalOffset inside the owner's
                    // data area, so the patch uses both offsets.
                    long diovrOffset = _owner.DataOffset;
                    project.ReadTo(diovrOffset, _writeBackInternalOffset, &rgx_or, sizeof(RGX_ObjectRenderer), _owner.Key);
                    rgx_or.BrushRefBlockOffset = _brushRefOffset;
                    rgx_or.PenRefBlockOffset = _penRefOffset;
                    rgx_or.ShadowRefBlockOffset = _shadowRefOffset;
                    rgx_or.FontRefBlockOffset = _fontRefOffset;
                    rgx_or.ImageRefBlockOffset = _imageRefOffset;
                    rgx_or.KeyBlockOffset = _keyBlockOffset;
                    project.WriteFrom(diovrOffset, _writeBackInternalOffset, &rgx_or, sizeof(RGX_ObjectRenderer), _owner.Key);
                    // Only the header bytes are saved, not the whole owner data.
                    project.Save(diovrOffset, _writeBackInternalOffset, sizeof(RGX_ObjectRenderer), _owner.Key);
                }
            } finally {
                ThreadSync.Exit(this);
            }
        }
        #endregion

        #region resource setup methods

        // Setup L-Attributes

        private BrushDescription GetBrushDescription(int index, int objIndex) {
            // The range check also turns a -1 from a key mismatch or an unset slot into the
            // fallback below.
            if (index >= 0 && index < _brushes.Count) {
                return _brushes[index];
            } else {
                // the attributes themselves do not exist in L-backend, retrieve settings from renderer
                var lentity = _layer.GetElement_Unsorted_Impl(objIndex);
                if (lentity != null && lentity is FilledLayoutElement) {
                    return ((FilledLayoutElement)lentity).Brush;
                }
                return BrushDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Returns the index of an equal brush, or appends the brush, so that equal styles share
        /// one entry. Appending saves a memento under the current transaction.
        /// </summary>
        private int GetInternalIndex(BrushDescription brush) {
            // Linear search with Equals, and the first equal entry wins, so this method never adds
            // a duplicate of an existing brush.
            for (int i = 0; i < _brushes.Count; ++i) {
                if (_brushes[i].Equals(brush)) {
                    return i;
                }
            }
            // The memento uses the ambient transaction. Every caller of this method is a Set
            // method running inside SetParameter's transaction.
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _brushes.Add(brush);
            return _brushes.Count - 1;
        }

        // Der aktuelle interne Stil eines Objekts wird durch diese Methode mit den Parametern eines gegebenen externen Brushes kombiniert.
        // Das Ergebnis ist im ungünstigen Falle ein neuer Objektspezifischer Stil, im günstigen Falle aber auch der Brush des Datenreferenzierers,
        // falls anderen Stils in Parametern keine Verwendung finden.
        private unsafe void SetBrush(int unsortedIndex, BrushDescription brush, BrushDescription.UpdateFlags flags, Transaction ta) {
            TestRealloc(); // Just to make sure...

            // The empty range starts with min Int32.MaxValue and max -1, so Extend can grow it.
            // The same range is sent with the pre-event and the post-event.
            EventHub.ObjectRange idxrange = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3:
                    // -3 covers every physical slot, every logical element and keys from 0 up to
                    // the largest key.
                    idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    break;
                case -2:
                    var uv = (UserLayerView)_layer.CurrentUserView;
                    // When all objects are selected, the full range is used without scanning.
                    // Otherwise the range is extended for each selected slot that is neither
                    // deleted nor grouped.
                    if (uv.AreAllSelected()) {
                        idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && uv.IsSelected_Unsorted(i)) {
                                idxrange = idxrange.Extend(i, _layer.UnsortedIndexToSortedIndex_Impl(i), _layer.UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    break;
                default:
                    // A single object gives a range of one slot, its sorted index and its key.
                    idxrange = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                    break;
            }
            // The pre-event is fired before any change, with the same range the post-event carries
            // at the end.
            EventHub.FireEvent(ta, this, EventHub.EventType.BrushChanged, false, new object[] { idxrange });

            // alle Objekte müssen neu behandelt werden
            if (unsortedIndex == -3 && (int)flags == unchecked((int)0xFFFFFFFF)) {
                ta.SaveObjectMemento(this);
                _brushes.Clear();
                _brushes.Add(brush);
                long ofsize = _owner.Project.GetBlockSize(_brushRefOffset);
                int nr = (int)((ofsize - sizeof(RGX_BlockHeader)) / 4);
                long of = sizeof(RGX_BlockHeader);
                // One raw undo entry covers the whole reference block, so the per-slot writes
                // below need no entries of their own.
                ta.SaveRawUndoData(this, 1, _brushRefOffset, sizeof(RGX_BlockHeader), ofsize - sizeof(RGX_BlockHeader));
                for (int i = 0; i < nr; i++) {
                    // The loop runs over the block's full capacity of nr slots. UpdateKey resets a
                    // slot to -1 when its key changed, and the write that follows sets it to 0.
                    UpdateKey(i, ta);
                    _owner.Project.WriteInt(_brushRefOffset, of, 0, _owner.Key);
                    of += 4;
                }
                // The single remaining brush becomes the last used.
                UpdateLastBrush(0, ta);
            } else if (unsortedIndex == -3) {
                ta.SaveObjectMemento(this);
                // Partial update of all objects: every shared brush is updated in place. Only
                // objects without their own entry get a new entry, derived from their element
                // brush.
                for (int j = 0; j < _brushes.Count; j++) {
                    BrushDescription bs = _brushes[j];
                    _brushes[j] = bs.Update(brush, flags);
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    // Deleted slots are skipped, but the offset still advances so it stays aligned
                    // with i. Grouped members are included here, unlike in the selection branch.
                    if (_layer.IsDeleted_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    // A stale key is refreshed first, so the slot read next belongs to the object
                    // now at this index.
                    if (!KeyOkay(i)) {
                        UpdateKey(i, ta);
                    }
                    int tbidx = GetBrushIndex(i);
                    // Objects that already point into the list were changed by the in-place update
                    // above. Only -1 slots need a new entry, derived from the element's own brush.
                    if (tbidx < 0) {           // sonst sind die Parameter eh irrelevant...
                        BrushDescription bold = GetBrushDescription(tbidx, i);
                        BrushDescription bnew = bold.Update(brush, flags);
                        int bidx = GetInternalIndex(bnew);
                        UpdateLastBrush(bidx, ta);
                        ta.SaveRawUndoData(this, 1, _brushRefOffset, of, 4);
                        _owner.Project.WriteInt(_brushRefOffset, of, bidx, _owner.Key);
                    }
                    of += 4;
                }

            } else if (unsortedIndex == -2) {
                var uv = (UserLayerView)_layer.CurrentUserView;
                // An empty selection returns before any change, so no post-event is fired in that
                // case.
                if (!uv.IsAnySelected()) {
                    return;
                }
                // Maps each old brush index to its updated index, so objects that share a brush
                // get one shared result instead of duplicates. -1 marks an index not yet mapped.
                int[] used = new int[_brushes.Count];
                for (int i = 0; i < used.Length; ++i) {
                    used[i] = -1;
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeletedOrGrouped_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (uv.IsSelected_Unsorted(i)) {
                        if (!KeyOkay(i)) {
                            UpdateKey(i, ta);
                        }
                        // The slot is read directly, because its key was checked or refreshed just
                        // before.
                        int tbidx = _owner.Project.ReadInt(_brushRefOffset, of, _owner.Key);
                        if (tbidx < 0) {
                            BrushDescription bold = GetBrushDescription(tbidx, i);
                            BrushDescription bnew = bold.Update(brush, flags);
                            int bidx = GetInternalIndex(bnew);
                            UpdateLastBrush(bidx, ta);
                            ta.SaveRawUndoData(this, 1, _brushRefOffset, of, 4);
                            _owner.Project.WriteInt(_brushRefOffset, of, bidx, _owner.Key);
                        } else {
                            // For example, three selected objects on brush 2 compute the updated
                            // brush once; all three then point at used[2].
                            if (used[tbidx] < 0) {
                                BrushDescription bold = GetBrushDescription(tbidx, i);
                                BrushDescription bnew = bold.Update(brush, flags);
                                used[tbidx] = GetInternalIndex(bnew);
                                UpdateLastBrush(used[tbidx], ta);
                            }
                            // Skips the write when the updated brush is equal to the existing one.
                            if (used[tbidx] != tbidx) {
                                ta.SaveRawUndoData(this, 1, _brushRefOffset, of, 4);
                                _owner.Project.WriteInt(_brushRefOffset, of, used[tbidx], _owner.Key);
                            }
                        }
                    }
                    of += 4;
                }

                // die Gruppenattribute des Layer-Renderers werden rekursiv verändert
                _layer.ReadLock(ta);
                // Grouped members were skipped above and are formatted here through their groups.
                // Groups that are not selected are recursed into as well.
                for (int i = 0; i < _layer.LogicalObjectCount_Impl; ++i) {
                    var le = _layer.GetElement(i);
                    if (le is GroupElement) {
                        SetBrush_Group((GroupElement)le, brush, flags, ta);
                    }
                }
            } else {
                // Einzelnes Objekt setzen...
                _layer.ReadLock(ta);
                // A negative sorted index skips the group lookup, and the slot is formatted as a
                // single object.
                int idx = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                GroupElement ge = null;
                if (idx >= 0) {
                    ge = _layer.GetElement(idx) as GroupElement;
                }
                if (ge != null) {
                    // Gruppe
                    SetBrush_Group(ge, brush, flags, ta);
                } else {
                    // ungruppiert...
                    UpdateKey(unsortedIndex, ta);
                    // UpdateKey runs before the slot read, so a slot left by another object reads
                    // -1 and takes the element's own brush as the base.
                    long of = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);
                    int bidx = _owner.Project.ReadInt(_brushRefOffset, of, _owner.Key);
                    BrushDescription bold = GetBrushDescription(bidx, unsortedIndex);
                    // Update is applied to the object's current style, so only the flagged
                    // attributes come from the given brush.
                    BrushDescription bnew = bold.Update(brush, flags);       // IMPORTANT: Spiegelbildlichkeit!!!
                    // GetInternalIndex finds or appends the merged brush. An equal index means the
                    // style is unchanged, and nothing is written.
                    int abidx = GetInternalIndex(bnew);
                    if (bidx != abidx) {       // es hat sich tatsächlich was geändert!
                        ta.SaveRawUndoData(this, 1, _brushRefOffset, of, 4);
                        _owner.Project.WriteInt(_brushRefOffset, of, abidx, _owner.Key);
                        UpdateLastBrush(abidx, ta);
                    }
                }
            }
            // The post-event closes the pair opened before the change, with the same range.
            EventHub.FireEvent(ta, this, EventHub.EventType.BrushChanged, true, new object[] { idxrange });
        }

        /// <summary>
        /// Recurses down to leaf elements and formats each by its unsorted index.
        /// </summary>
        private void SetBrush_Group(GroupElement ge, BrushDescription brush, BrushDescription.UpdateFlags flags, Transaction ta) {
            // Each leaf goes through the single-object path of SetBrush, which fires its own pre-
            // and post-event for that slot.
            foreach (LayoutElement le in ge.Elements) {
                if (le is GroupElement) {
                    SetBrush_Group((GroupElement)le, brush, flags, ta);     // recursion
                } else {
                    SetBrush(le.UnsortedIndex, brush, flags, ta);
                }
            }
        }

        private void SetPen_Group(GroupElement ge, PenDescription pen, PenDescription.UpdateFlags flags, Transaction ta) {
            // Same recursion as SetBrush_Group, with pens.
            foreach (LayoutElement le in ge.Elements) {
                if (le is GroupElement) {
                    SetPen_Group((GroupElement)le, pen, flags, ta);     // recursion
                } else {
                    SetPen(le.UnsortedIndex, pen, flags, ta);
                }
            }
        }

        private void SetShadow_Group(GroupElement ge, ShadowDescription shadow, ShadowDescription.UpdateFlags flags, Transaction ta) {
            // Same recursion as SetBrush_Group, with shadows.
            foreach (LayoutElement le in ge.Elements) {
                if (le is GroupElement) {
                    SetShadow_Group((GroupElement)le, shadow, flags, ta);     // recursion
                } else {
                    SetShadow(le.UnsortedIndex, shadow, flags, ta);
                }
            }
        }

        private void SetFont_Group(GroupElement ge, FontDescription font, FontDescription.UpdateFlags flags, Transaction ta) {
            // Same recursion as SetBrush_Group, with fonts.
            foreach (LayoutElement le in ge.Elements) {
                if (le is GroupElement) {
                    SetFont_Group((GroupElement)le, font, flags, ta);     // recursion
                } else {
                    SetFont(le.UnsortedIndex, font, flags, ta);
                }
            }
        }

        private void SetSymbol_Group(GroupElement ge, SymbolDescription symbol, SymbolDescription.UpdateFlags flags, Transaction ta) {
            // Same recursion as SetBrush_Group, with symbols.
            foreach (LayoutElement le in ge.Elements) {
                if (le is GroupElement) {
                    SetSymbol_Group((GroupElement)le, symbol, flags, ta);     // recursion
                } else {
                    SetSymbol(le.UnsortedIndex, symbol, flags, ta);
                }
            }
        }

        /// <summary>
        /// Pen variant of the find-or-append lookup; appending saves a memento under the current
        /// transaction.
        /// </summary>
        private int GetInternalIndex(PenDescription pen) {
            for (int i = 0; i < _pens.Count; ++i) {
                if (_pens[i].Equals(pen)) {
                    return i;
                }
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _pens.Add(pen);
            return _pens.Count - 1;
        }

        /// <summary>
        /// Pens stored in the list are returned as they are; only the element or default fallback
        /// is converted below.
        /// </summary>
        private PenDescription GetPenDescription(int index, int objIndex) {
            if (index >= 0 && index < _pens.Count) {
                return _pens[index];
            } else {
                var lentity = _layer.GetElement_Unsorted_Impl(objIndex);
                PenDescription pd;
                if (lentity != null && lentity is DrawnLayoutElement) {
                    pd = ((DrawnLayoutElement)lentity).Pen;
                } else {
                    pd = PenDescription.CreateDefault();
                }
                // Fallback element pens are converted to this map layer's units, just like pens
                // set through SetPen.
                _mapLayer.AdjustFixation(ref pd);
                return pd;
            }
        }

        // Der aktuelle interne Pen eines Objekts wird durch diese Methode mit den Parametern eines gegebenen externen Pen kombiniert.
        // Das Ergebnis ist im ungünstigen Falle ein neuer Objektspezifischer Pen, im günstigen Falle aber auch der Pen des Datenreferenzierers,
        // falls anderen Stils in Parametern keine Verwendung finden.
        private unsafe void SetPen(int unsortedIndex, PenDescription pen, PenDescription.UpdateFlags flags, Transaction ta) {
            TestRealloc(); // Just to make sure...

            // Converts the incoming pen's size units to the map layer only when the owner is a
            // layout.
            if (_owner is Layout) {
                _mapLayer.AdjustFixation(ref pen);
            }
            EventHub.ObjectRange idxrange = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3:
                    idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    break;
                case -2:
                    var uv = (UserLayerView)_layer.CurrentUserView;
                    if (uv.AreAllSelected()) {
                        idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && uv.IsSelected_Unsorted(i)) {
                                idxrange = idxrange.Extend(i, _layer.UnsortedIndexToSortedIndex_Impl(i), _layer.UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    break;
                default:
                    idxrange = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                    break;
            }
            // PenChanged brackets the change in the same way BrushChanged does in SetBrush.
            EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, false, new object[] { idxrange });

            // alle Objekte müssen neu behandelt werden
            if (unsortedIndex == -3 && (int)flags == unchecked((int)0xFFFFFFFF)) {
                ta.SaveObjectMemento(this);
                _pens.Clear();
                _pens.Add(pen);
                long ofsize = _owner.Project.GetBlockSize(_penRefOffset);
                int nr = (int)((ofsize - sizeof(RGX_BlockHeader)) / 4);
                long of = sizeof(RGX_BlockHeader);
                ta.SaveRawUndoData(this, 2, _penRefOffset, sizeof(RGX_BlockHeader), ofsize - sizeof(RGX_BlockHeader));
                for (int i = 0; i < nr; i++) {
                    UpdateKey(i, ta);
                    _owner.Project.WriteInt(_penRefOffset, of, 0, _owner.Key);
                    of += 4;
                }
                UpdateLastPen(0, ta);

            } else if (unsortedIndex == -3) {
                // Every pen in the list is updated in place, and -1 slots then get an entry
                // derived from their element's pen.
                ta.SaveObjectMemento(this);
                for (int j = 0; j < _pens.Count; j++) {
                    PenDescription ps = _pens[j];
                    _pens[j] = ps.Update(pen, flags);
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeleted_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (!KeyOkay(i)) {
                        UpdateKey(i, ta);
                    }
                    int tbidx = GetPenIndex(i);
                    if (tbidx < 0) {                                                 // sonst sind die Parameter eh irrelevant...
                        PenDescription bold = GetPenDescription(tbidx, i);
                        PenDescription bnew = bold.Update(pen, flags);
                        int bidx = GetInternalIndex(bnew);
                        UpdateLastPen(bidx, ta);
                        ta.SaveRawUndoData(this, 2, _penRefOffset, of, 4);
                        _owner.Project.WriteInt(_penRefOffset, of, bidx, _owner.Key);
                    }
                    of += 4;
                }
            } else if (unsortedIndex == -2) {
                var uv = (UserLayerView)_layer.CurrentUserView;
                if (!uv.IsAnySelected()) {
                    return;
                }
                // Maps old pen indices to updated ones, as in SetBrush, so objects sharing a pen
                // keep sharing one result.
                int[] used = new int[_pens.Count];
                for (int i = 0; i < used.Length; ++i) {
                    used[i] = -1;
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeletedOrGrouped_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (uv.IsSelected_Unsorted(i)) {
                        if (!KeyOkay(i)) {
                            UpdateKey(i, ta);
                        }
                        int tbidx = _owner.Project.ReadInt(_penRefOffset, of, _owner.Key);
                        if (tbidx < 0) {
                            PenDescription bold = GetPenDescription(tbidx, i);
                            PenDescription bnew = bold.Update(pen, flags);
                            int bidx = GetInternalIndex(bnew);
                            UpdateLastPen(bidx, ta);
                            ta.SaveRawUndoData(this, 2, _penRefOffset, of, 4);
                            _owner.Project.WriteInt(_penRefOffset, of, bidx, _owner.Key);
                        } else {
                            if (used[tbidx] < 0) {
                                PenDescription bold = GetPenDescription(tbidx, i);
                                PenDescription bnew = bold.Update(pen, flags);
                                used[tbidx] = GetInternalIndex(bnew);
                                UpdateLastPen(used[tbidx], ta);
                            }
                            if (used[tbidx] != tbidx) {
                                ta.SaveRawUndoData(this, 2, _penRefOffset, of, 4);
                                _owner.Project.WriteInt(_penRefOffset, of, used[tbidx], _owner.Key);
                            }
                        }
                    }
                    of += 4;
                }

                // die Gruppenattribute des Layer-Renderers werden rekursiv verändert
                _layer.ReadLock(ta);
                // Group members skipped in the scan above are formatted here by recursing into
                // every group element.
                for (int i = 0; i < _layer.LogicalObjectCount_Impl; ++i) {
                    var le = _layer.GetElement(i);
                    if (le is GroupElement) {
                        SetPen_Group((GroupElement)le, pen, flags, ta);
                    }
                }
            } else {
                // Einzelnes Objekt setzen..
                _layer.ReadLock(ta);
                int idx = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                GroupElement ge = null;
                if (idx >= 0) {
                    ge = _layer.GetElement(idx) as GroupElement;
                }
                if (ge != null) {
                    // Gruppe
                    SetPen_Group(ge, pen, flags, ta);
                } else {
                    // ungruppiert...
                    long of = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);
                    // The offset is computed before UpdateKey here; the order has no effect
                    // because UpdateKey does not change the slot position.
                    UpdateKey(unsortedIndex, ta);
                    int bidx = _owner.Project.ReadInt(_penRefOffset, of, _owner.Key);
                    PenDescription bold = GetPenDescription(bidx, unsortedIndex);
                    PenDescription bnew = bold.Update(pen, flags);       // IMPORTANT: Spiegelbildlichkeit!!!
                    int abidx = GetInternalIndex(bnew);
                    if (bidx != abidx) {       // es hat sich tatsächlich was geändert!
                        ta.SaveRawUndoData(this, 2, _penRefOffset, of, 4);
                        _owner.Project.WriteInt(_penRefOffset, of, abidx, _owner.Key);
                        UpdateLastPen(abidx, ta);
                    }
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, true, new object[] { idxrange });
        }

        /// <summary>
        /// Shadow variant of the find-or-append lookup.
        /// </summary>
        private int GetInternalIndex(ShadowDescription shadow) {
            for (int i = 0; i < _shadows.Count; ++i) {
                if (_shadows[i].Equals(shadow)) {
                    return i;
                }
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _shadows.Add(shadow);
            return _shadows.Count - 1;
        }

        private ShadowDescription GetShadowDescription(int index, int objIndex) {
            if (index >= 0 && index < _shadows.Count) {
                return _shadows[index];
            } else {
                // Fallback shadows come from drawn elements; other elements get the default
                // shadow. Unlike pens and fonts, no fixation conversion is applied.
                var lentity = _layer.GetElement_Unsorted_Impl(objIndex);
                if (lentity != null && lentity is DrawnLayoutElement) {
                    return ((DrawnLayoutElement)lentity).Shadow;
                }
                return ShadowDescription.CreateDefault();
            }
        }

        // Der aktuelle interne Shadow eines Objekts wird durch diese Methode mit den Parametern eines gegebenen externen Shadow kombiniert.
        // Das Ergebnis ist im ungünstigen Falle ein neuer Objektspezifischer Shadow, im günstigen Falle aber auch der Shadow des Datenreferenzierers,
        // falls anderen Stils in Parametern keine Verwendung finden.
        private unsafe void SetShadow(int unsortedIndex, ShadowDescription shadow, ShadowDescription.UpdateFlags flags, Transaction ta) {
            TestRealloc(); // Just to make sure...

            // Shadows get no unit conversion on the way in, unlike pens and fonts.
            EventHub.ObjectRange idxrange = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3:
                    idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    break;
                case -2:
                    var uv = (UserLayerView)_layer.CurrentUserView;
                    if (uv.AreAllSelected()) {
                        idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && uv.IsSelected_Unsorted(i)) {
                                idxrange = idxrange.Extend(i, _layer.UnsortedIndexToSortedIndex_Impl(i), _layer.UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    break;
                default:
                    idxrange = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                    break;
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, false, new object[] { idxrange });

            // alle Objekte müssen neu behandelt werden
            if (unsortedIndex == -3 && (int)flags == unchecked((int)0xFFFFFFFF)) {
                ta.SaveObjectMemento(this);
                _shadows.Clear();
                _shadows.Add(shadow);
                long ofsize = _owner.Project.GetBlockSize(_shadowRefOffset);
                int nr = (int)((ofsize - sizeof(RGX_BlockHeader)) / 4);
                long of = sizeof(RGX_BlockHeader);
                ta.SaveRawUndoData(this, 3, _shadowRefOffset, sizeof(RGX_BlockHeader), ofsize - sizeof(RGX_BlockHeader));
                for (int i = 0; i < nr; i++) {
                    UpdateKey(i, ta);
                    _owner.Project.WriteInt(_shadowRefOffset, of, 0, _owner.Key);
                    of += 4;
                }
                UpdateLastShadow(0, ta);
            } else if (unsortedIndex == -3) {
                // Every shadow is updated in place, and -1 slots then get an entry derived from
                // their element's shadow.
                ta.SaveObjectMemento(this);
                for (int j = 0; j < _shadows.Count; j++) {
                    ShadowDescription ws = _shadows[j];
                    _shadows[j] = ws.Update(shadow, flags);
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeleted_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (!KeyOkay(i)) {
                        UpdateKey(i, ta);
                    }
                    int tbidx = GetShadowIndex(i);
                    if (tbidx < 0) {                  // sonst sind die Parameter eh irrelevant...
                        ShadowDescription bold = GetShadowDescription(tbidx, i);
                        ShadowDescription bnew = bold.Update(shadow, flags);
                        int bidx = GetInternalIndex(bnew);
                        UpdateLastShadow(bidx, ta);
                        ta.SaveRawUndoData(this, 3, _shadowRefOffset, of, 4);
                        _owner.Project.WriteInt(_shadowRefOffset, of, bidx, _owner.Key);
                    }
                    of += 4;
                }
            } else if (unsortedIndex == -2) {
                var uv = (UserLayerView)_layer.CurrentUserView;
                if (!uv.IsAnySelected()) {
                    return;
                }
                // Maps old shadow indices to updated ones, so shared shadows are merged once.
                int[] used = new int[_shadows.Count];
                for (int i = 0; i < used.Length; ++i) {
                    used[i] = -1;
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeletedOrGrouped_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (uv.IsSelected_Unsorted(i)) {
                        if (!KeyOkay(i)) {
                            UpdateKey(i, ta);
                        }
                        int tbidx = _owner.Project.ReadInt(_shadowRefOffset, of, _owner.Key);
                        if (tbidx < 0) {
                            ShadowDescription sold = GetShadowDescription(tbidx, i);
                            ShadowDescription snew = sold.Update(shadow, flags);
                            int sidx = GetInternalIndex(snew);
                            UpdateLastShadow(sidx, ta);
                            ta.SaveRawUndoData(this, 3, _shadowRefOffset, of, 4);
                            _owner.Project.WriteInt(_shadowRefOffset, of, sidx, _owner.Key);
                        } else {
                            if (used[tbidx] < 0) {
                                ShadowDescription sold = GetShadowDescription(tbidx, i);
                                ShadowDescription snew = sold.Update(shadow, flags);
                                used[tbidx] = GetInternalIndex(snew);
                                UpdateLastShadow(used[tbidx], ta);
                            }
                            if (used[tbidx] != tbidx) {
                                ta.SaveRawUndoData(this, 3, _shadowRefOffset, of, 4);
                                _owner.Project.WriteInt(_shadowRefOffset, of, used[tbidx], _owner.Key);
                            }
                        }
                    }
                    of += 4;
                }

                // die Gruppenattribute des Layer-Renderers werden rekursiv verändert
                _layer.ReadLock(ta);
                // Grouped members are formatted through their groups, as in the other Set methods.
                for (int i = 0; i < _layer.LogicalObjectCount_Impl; ++i) {
                    var le = _layer.GetElement(i);
                    if (le is GroupElement) {
                        SetShadow_Group((GroupElement)le, shadow, flags, ta);
                    }
                }
            } else {
                // Einzelnes Objekt setzen..
                _layer.ReadLock(ta);
                int idx = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                GroupElement ge = null;
                if (idx >= 0) {
                    ge = _layer.GetElement(idx) as GroupElement;
                }
                if (ge != null) {
                    // Gruppe
                    SetShadow_Group(ge, shadow, flags, ta);
                } else {
                    // ungruppiert...
                    long of = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);
                    // UpdateKey claims the slot before its index is read, so a reused slot starts
                    // from the element's shadow.
                    UpdateKey(unsortedIndex, ta);
                    int sidx = _owner.Project.ReadInt(_shadowRefOffset, of, _owner.Key);
                    ShadowDescription sold = GetShadowDescription(sidx, unsortedIndex);
                    ShadowDescription snew = sold.Update(shadow, flags);       // IMPORTANT: Spiegelbildlichkeit!!!
                    int asidx = GetInternalIndex(snew);
                    if (sidx != asidx) {       // es hat sich tatsächlich was geändert!
                        ta.SaveRawUndoData(this, 3, _shadowRefOffset, of, 4);
                        _owner.Project.WriteInt(_shadowRefOffset, of, asidx, _owner.Key);
                        UpdateLastShadow(asidx, ta);
                    }
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, true, new object[] { idxrange });
        }

        /// <summary>
        /// Font variant of the find-or-append lookup.
        /// </summary>
        private int GetInternalIndex(FontDescription font) {
            for (int i = 0; i < _fonts.Count; ++i) {
                if (_fonts[i].Equals(font)) {
                    return i;
                }
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _fonts.Add(font);
            return _fonts.Count - 1;
        }

        /// <summary>
        /// Fallback fonts are converted to the map layer's units, matching SetFont.
        /// </summary>
        private FontDescription GetFontDescription(int index, int objIndex) {
            if (index >= 0 && index < _fonts.Count) {
                return _fonts[index];
            } else {
                // Only text elements carry a font; all other elements fall back to the default
                // font.
                var lentity = _layer.GetElement_Unsorted_Impl(objIndex);
                FontDescription fd;
                if (lentity != null && lentity is TextElement) {
                    fd = ((TextElement)lentity).Font;
                } else {
                    fd = FontDescription.CreateDefault();
                }
                _mapLayer.AdjustFixation(ref fd);
                return fd;
            }
        }

        // Der aktuelle interne Font eines Objekts wird durch diese Methode mit den Parametern eines gegebenen externen Font kombiniert.
        // Das Ergebnis ist im ungünstigen Falle ein neuer Objektspezifischer Font, im günstigen Falle aber auch der Font des Datenreferenzierers,
        // falls anderen Stils in Parametern keine Verwendung finden.
        private unsafe void SetFont(int unsortedIndex, FontDescription font, FontDescription.UpdateFlags flags, Transaction ta) {
            TestRealloc(); // Just to make sure...

            // Incoming fonts are converted to the map layer's units when the owner is a layout, as
            // pens are in SetPen.
            if (_owner is Layout) {
                _mapLayer.AdjustFixation(ref font);
            }

            EventHub.ObjectRange idxrange = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3:
                    idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    break;
                case -2:
                    var uv = (UserLayerView)_layer.CurrentUserView;
                    if (uv.AreAllSelected()) {
                        idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && uv.IsSelected_Unsorted(i)) {
                                idxrange = idxrange.Extend(i, _layer.UnsortedIndexToSortedIndex_Impl(i), _layer.UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    break;
                default:
                    idxrange = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                    break;
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false, new object[] { idxrange });

            // alle Objekte müssen neu behandelt werden
            if (unsortedIndex == -3 && (int)flags == unchecked((int)0xFFFFFFFF)) {
                ta.SaveObjectMemento(this);
                _fonts.Clear();
                _fonts.Add(font);
                long ofsize = _owner.Project.GetBlockSize(_fontRefOffset);
                int nr = (int)((ofsize - sizeof(RGX_BlockHeader)) / 4);
                long of = sizeof(RGX_BlockHeader);
                ta.SaveRawUndoData(this, 4, _fontRefOffset, sizeof(RGX_BlockHeader), ofsize - sizeof(RGX_BlockHeader));
                for (int i = 0; i < nr; i++) {
                    UpdateKey(i, ta);
                    _owner.Project.WriteInt(_fontRefOffset, of, 0, _owner.Key);
                    of += 4;
                }
                UpdateLastFont(0, ta);
            } else if (unsortedIndex == -3) {
                // Every font is updated in place, and -1 slots then get an entry derived from
                // their element's font.
                ta.SaveObjectMemento(this);
                for (int j = 0; j < _fonts.Count; j++) {
                    FontDescription fs = _fonts[j];
                    _fonts[j] = fs.Update(font, flags);            // IMPORTANT: Spiegelbildlichkeit!!!
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeleted_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (!KeyOkay(i)) {
                        UpdateKey(i, ta);
                    }
                    int tbidx = GetFontIndex(i);
                    if (tbidx < 0) {                                         // sonst sind die Parameter eh irrelevant...
                        FontDescription bold = GetFontDescription(tbidx, i);
                        FontDescription bnew = bold.Update(font, flags);
                        int bidx = GetInternalIndex(bnew);
                        UpdateLastFont(bidx, ta);
                        ta.SaveRawUndoData(this, 4, _fontRefOffset, of, 4);
                        _owner.Project.WriteInt(_fontRefOffset, of, bidx, _owner.Key);
                    }
                    of += 4;
                }
            } else if (unsortedIndex == -2) {
                var uv = (UserLayerView)_layer.CurrentUserView;
                if (!uv.IsAnySelected()) {
                    return;
                }
                // Maps old font indices to updated ones, so objects sharing a font keep sharing
                // one result.
                int[] used = new int[_fonts.Count];
                for (int i = 0; i < used.Length; ++i) {
                    used[i] = -1;
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeletedOrGrouped_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (uv.IsSelected_Unsorted(i)) {
                        if (!KeyOkay(i)) {
                            UpdateKey(i, ta);
                        }
                        int tbidx = _owner.Project.ReadInt(_fontRefOffset, of, _owner.Key);
                        if (tbidx < 0) {
                            FontDescription bold = GetFontDescription(tbidx, i);
                            FontDescription bnew = bold.Update(font, flags);
                            int bidx = GetInternalIndex(bnew);
                            UpdateLastFont(bidx, ta);
                            ta.SaveRawUndoData(this, 4, _fontRefOffset, of, 4);
                            _owner.Project.WriteInt(_fontRefOffset, of, bidx, _owner.Key);
                        } else {
                            if (used[tbidx] < 0) {
                                FontDescription bold = GetFontDescription(tbidx, i);
                                FontDescription bnew = bold.Update(font, flags);
                                used[tbidx] = GetInternalIndex(bnew);
                                UpdateLastFont(used[tbidx], ta);
                            }
                            if (used[tbidx] != tbidx) {
                                ta.SaveRawUndoData(this, 4, _fontRefOffset, of, 4);
                                _owner.Project.WriteInt(_fontRefOffset, of, used[tbidx], _owner.Key);
                            }
                        }
                    }
                    of += 4;
                }

                // die Gruppenattribute des Layer-Renderers werden rekursiv verändert
                _layer.ReadLock(ta);
                // Group members are formatted through their groups here.
                for (int i = 0; i < _layer.LogicalObjectCount_Impl; ++i) {
                    var le = _layer.GetElement(i);
                    if (le is GroupElement) {
                        SetFont_Group((GroupElement)le, font, flags, ta);
                    }
                }
            } else {
                // Einzelnes Objekt setzen..
                _layer.ReadLock(ta);
                int idx = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                GroupElement ge = null;
                if (idx >= 0) {
                    ge = _layer.GetElement(idx) as GroupElement;
                }
                if (ge != null) {
                    // Gruppe
                    SetFont_Group(ge, font, flags, ta);
                } else {
                    // ungruppiert...
                    long of = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);
                    // UpdateKey claims the slot before its font index is read.
                    UpdateKey(unsortedIndex, ta);
                    int bidx = _owner.Project.ReadInt(_fontRefOffset, of, _owner.Key);
                    FontDescription bold = GetFontDescription(bidx, unsortedIndex);
                    FontDescription bnew = bold.Update(font, flags);              // IMPORTANT: Spiegelbildlichkeit!!!
                    int abidx = GetInternalIndex(bnew);
                    if (bidx != abidx) {                // es hat sich tatsächlich was geändert!
                        ta.SaveRawUndoData(this, 4, _fontRefOffset, of, 4);
                        _owner.Project.WriteInt(_fontRefOffset, of, abidx, _owner.Key);
                        UpdateLastFont(abidx, ta);
                    }
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true, new object[] { idxrange });
        }

        /// <summary>
        /// Symbol variant of the find-or-append lookup.
        /// </summary>
        private int GetInternalIndex(SymbolDescription symbol) {
            for (int i = 0; i < _images.Count; ++i) {
                if (_images[i].Equals(symbol)) {
                    return i;
                }
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _images.Add(symbol);
            return _images.Count - 1;
        }

        /// <summary>
        /// Builds a symbol from an image element's colors and resource. UsesOriginalColor is true
        /// when the source and target colors are equal.
        /// </summary>
        private SymbolDescription GetSymbolDescription(int index, int objIndex) {
            if (index >= 0 && index < _images.Count) {
                return _images[index];
            } else {
                var lentity = _layer.GetElement_Unsorted_Impl(objIndex);
                // Image elements give a symbol built from their own colors and image resource; any
                // other element gets the default symbol.
                if (lentity != null && lentity is ImageElement) {
                    var imel = (ImageElement)lentity;
                    return new SymbolDescription() {
                        Alpha = imel.Alpha,
                        Color = imel.TargetColor,
                        Fixation = SizeFixationType.Geo,
                        HotSpot = new PointF(50, 50),
                        Size = 0,
                        MinSize = 0,
                        MaxSize = 0,
                        RawImage = null,
                        SymbolKey = imel.ImageResource.Key,
                        TransparentColor = imel.TransparentColor,
                        UsesVariableColor = true,
                        UsesOriginalColor = imel.SourceColor == imel.TargetColor,
                        VariableColor = imel.SourceColor
                    };
                }
                return SymbolDescription.CreateDefault();
            }
        }

        // Der aktuelle interne Image eines Objekts wird durch diese Methode mit den Parametern eines gegebenen externen Image kombiniert.
        // Das Ergebnis ist im ungünstigen Falle ein neuer Objektspezifischer Image, im günstigen Falle aber auch der Image des Datenreferenzierers,
        // falls anderen Stils in Parametern keine Verwendung finden.
        private unsafe void SetSymbol(int unsortedIndex, SymbolDescription symbol, SymbolDescription.UpdateFlags flags, Transaction ta) {
            // Symbols get no unit conversion here; SetParameter already forced their size,
            // fixation and hot spot.
            TestRealloc(); // Just to make sure...

            EventHub.ObjectRange idxrange = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3:
                    idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    break;
                case -2:
                    var uv = (UserLayerView)_layer.CurrentUserView;
                    if (uv.AreAllSelected()) {
                        idxrange = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && uv.IsSelected_Unsorted(i)) {
                                idxrange = idxrange.Extend(i, _layer.UnsortedIndexToSortedIndex_Impl(i), _layer.UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    break;
                default:
                    idxrange = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
                    break;
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.SymbolChanged, false, new object[] { idxrange });

            // alle Objekte müssen neu behandelt werden
            if (unsortedIndex == -3 && (int)flags == unchecked((int)0xFFFFFFFF)) {
                ta.SaveObjectMemento(this);
                _images.Clear();
                _images.Add(symbol);
                long ofsize = _owner.Project.GetBlockSize(_imageRefOffset);
                int nr = (int)((ofsize - sizeof(RGX_BlockHeader)) / 4);
                long of = sizeof(RGX_BlockHeader);
                ta.SaveRawUndoData(this, 5, _imageRefOffset, sizeof(RGX_BlockHeader), ofsize - sizeof(RGX_BlockHeader));
                for (int i = 0; i < nr; i++) {
                    UpdateKey(i, ta);
                    _owner.Project.WriteInt(_imageRefOffset, of, 0, _owner.Key);
                    of += 4;
                }
                UpdateLastImage(0, ta);
            } else if (unsortedIndex == -3) {
                // Every symbol is updated in place, and -1 slots then get an entry derived from
                // their image element.
                ta.SaveObjectMemento(this);
                for (int j = 0; j < _images.Count; j++) {
                    SymbolDescription bs = _images[j];
                    _images[j] = bs.Update(symbol, flags);
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeleted_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (!KeyOkay(i)) {
                        UpdateKey(i, ta);
                    }
                    int tbidx = GetImageIndex(i);
                    if (tbidx < 0) {                  // sonst sind die Parameter eh irrelevant...
                        SymbolDescription bold = GetSymbolDescription(tbidx, i);
                        SymbolDescription bnew = bold.Update(symbol, flags);
                        int bidx = GetInternalIndex(bnew);
                        UpdateLastImage(bidx, ta);
                        ta.SaveRawUndoData(this, 5, _imageRefOffset, of, 4);
                        _owner.Project.WriteInt(_imageRefOffset, of, bidx, _owner.Key);
                    }
                    of += 4;
                }
            } else if (unsortedIndex == -2) {
                var uv = (UserLayerView)_layer.CurrentUserView;
                if (!uv.IsAnySelected()) {
                    return;
                }
                // Maps old symbol indices to updated ones, so objects sharing a symbol keep
                // sharing one result.
                int[] used = new int[_images.Count];
                for (int i = 0; i < used.Length; ++i) {
                    used[i] = -1;
                }
                long of = sizeof(RGX_BlockHeader);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {         // alle auflisten
                    if (_layer.IsDeletedOrGrouped_Impl(i)) {
                        of += 4;
                        continue;
                    }
                    if (uv.IsSelected_Unsorted(i)) {
                        if (!KeyOkay(i)) {
                            UpdateKey(i, ta);
                        }
                        int tbidx = _owner.Project.ReadInt(_imageRefOffset, of, _owner.Key);
                        if (tbidx < 0) {
                            SymbolDescription iold = GetSymbolDescription(tbidx, i);
                            SymbolDescription inew = iold.Update(symbol, flags);
                            int iidx = GetInternalIndex(inew);
                            UpdateLastImage(iidx, ta);
                            ta.SaveRawUndoData(this, 5, _imageRefOffset, of, 4);
                            _owner.Project.WriteInt(_imageRefOffset, of, iidx, _owner.Key);
                        } else {
                            if (used[tbidx] < 0) {
                                SymbolDescription iold = GetSymbolDescription(tbidx, i);
                                SymbolDescription inew = iold.Update(symbol, flags);
                                used[tbidx] = GetInternalIndex(inew);
                                UpdateLastImage(used[tbidx], ta);
                            }
                            if (used[tbidx] != tbidx) {
                                ta.SaveRawUndoData(this, 5, _imageRefOffset, of, 4);
                                _owner.Project.WriteInt(_imageRefOffset, of, used[tbidx], _owner.Key);
                            }
                        }
                    }
                    of += 4;
                }

                // die Gruppenattribute des Layer-Renderers werden rekursiv verändert
                _layer.ReadLock(ta);
                // Group members are formatted through their groups here.
                for (int i = 0; i < _layer.LogicalObjectCount_Impl; ++i) {
                    var le = _layer.GetElement(i);
                    if (le is GroupElement) {
                        SetSymbol_Group((GroupElement)le, symbol, flags, ta);
                    }
                }
            } else {
                // Einzelnes Objekt setzen..
                _layer.ReadLock(ta);
                int idx = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                GroupElement ge = null;
                if (idx >= 0) {
                    ge = _layer.GetElement(idx) as GroupElement;
                }
                if (ge != null) {
                    // Gruppe
                    SetSymbol_Group(ge, symbol, flags, ta);
                } else {
                    // ungruppiert...
                    long of = sizeof(RGX_BlockHeader) + 4 * ((long)unsortedIndex);
                    // UpdateKey claims the slot before its symbol index is read.
                    UpdateKey(unsortedIndex, ta);
                    int iidx = _owner.Project.ReadInt(_imageRefOffset, of, _owner.Key);
                    SymbolDescription iold = GetSymbolDescription(iidx, unsortedIndex);
                    SymbolDescription inew = iold.Update(symbol, flags);       // IMPORTANT: Spiegelbildlichkeit!!!
                    int aiidx = GetInternalIndex(inew);
                    if (iidx != aiidx) {
                        // es hat sich tatsächlich was geändert!
                        ta.SaveRawUndoData(this, 5, _imageRefOffset, of, 4);
                        _owner.Project.WriteInt(_imageRefOffset, of, aiidx, _owner.Key);
                        UpdateLastImage(aiidx, ta);
                    }
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.SymbolChanged, true, new object[] { idxrange });
        }
        #endregion

        #region more IBackendRenderer interface implementations

        /// <summary>
        /// Renderer type code written first by SaveTo. The same value is passed to ExportBlock
        /// calls.
        /// </summary>
        public ushort Type { get { return 255; } }

        public IMapLayer MapLayer { get { return _mapLayer; } }

        public ILayer ReferencedLayer {
            get {
                // This renderer reports no referenced layer.
                return null;
            }
        }
        #endregion

        #region undo and snapshot information
        /// <summary>
        /// Snapshot used for undo. Pens are deep-copied for the same mutability reason as in
        /// CreateCopy. Block contents are not included and are restored through raw undo data.
        /// </summary>
        public IMemento CreateMemento() {
            // The lists are copied into arrays, so later adds and replacements in the live lists
            // do not alter the snapshot.
            var m = new Memento();
            m.Brushes = _brushes.ToArray();
            m.Pens = _pens.ToArray();
            for (int i = 0; i < m.Pens.Length; ++i) {
                m.Pens[i] = m.Pens[i].Clone();
            }
            m.Shadows = _shadows.ToArray();
            m.Fonts = _fonts.ToArray();
            m.Images = _images.ToArray();
            m.LastBrushUsed = _lastBrushUsed;
            m.LastPenUsed = _lastPenUsed;
            m.LastShadowUsed = _lastShadowUsed;
            m.LastFontUsed = _lastFontUsed;
            m.LastImageUsed = _lastImageUsed;
            return m;
        }

        /// <summary>
        /// This renderer holds no counted references, so no changes are reported.
        /// </summary>
        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes) {
        }

        public void RestoreState(IMemento memento) {
            Memento m = (Memento)memento;
            // Only the lists and last-used indices are restored. Block contents come back
            // separately through the raw undo data resolved by GetBaseOffset.
            _brushes = new List<BrushDescription>(m.Brushes);
            _pens = new List<PenDescription>(m.Pens);
            _shadows = new List<ShadowDescription>(m.Shadows);
            _fonts = new List<FontDescription>(m.Fonts);
            _images = new List<SymbolDescription>(m.Images);
            _lastBrushUsed = m.LastBrushUsed;
            _lastPenUsed = m.LastPenUsed;
            _lastShadowUsed = m.LastShadowUsed;
            _lastFontUsed = m.LastFontUsed;
            _lastImageUsed = m.LastImageUsed;
        }

        /// <summary>
        /// Resolves the block codes logged by SaveRawUndoData, so undo writes to the block's
        /// current offset even after a reallocation.
        /// </summary>
        public long GetBaseOffset(int blockCode) {
            // The codes follow the BLOCKCODE constants, and any other code throws
            // ArgumentException.
            switch (blockCode) {
                case 0:
                    return _keyBlockOffset;
                case 1:
                    return _brushRefOffset;
                case 2:
                    return _penRefOffset;
                case 3:
                    return _shadowRefOffset;
                case 4:
                    return _fontRefOffset;
                case 5:
                    return _imageRefOffset;
                default:
                    throw new ArgumentException();
            }
        }
        #endregion

        #region import and export methods

        /// <summary>
        /// Snapshot of the five lists and the last-used indices, taken by CreateMemento and applied
        /// by RestoreState.
        /// </summary>
        private class Memento : IMemento {
            public BrushDescription[] Brushes;
            public PenDescription[] Pens;
            public ShadowDescription[] Shadows;
            public FontDescription[] Fonts;
            public SymbolDescription[] Images;

            public int LastBrushUsed;
            public int LastPenUsed;
            public int LastShadowUsed;
            public int LastFontUsed;
            public int LastImageUsed;

            /// <summary>
            /// Rough undo memory estimate in bytes per stored description.
            /// </summary>
            public int MemorySize {
                get {
                    // 40 bytes of fixed overhead plus a per-entry estimate for each list. For
                    // example, 2 brushes and 1 pen give 40 + 40 + 96 = 176.
                    int z = 40;
                    if (Brushes != null) {
                        z += Brushes.Length * 20;       //  4*4 + 4
                    }
                    if (Fonts != null) {
                        z += Fonts.Length * 96;         //  64(w/o) + 32
                    }
                    if (Pens != null) {
                        z += Pens.Length * 96;          //  64(w/o) + 32
                    }
                    if (Shadows != null) {
                        z += Shadows.Length * 24;       //  4*4 + 4 + 4*4 + 4 + 4
                    }
                    if (Images != null) {
                        z += Images.Length * 176;       //  56(w/o) + 48 + 48 + 2 + 4 + 16 + 2
                    }
                    return z;
                }
            }
        }

        /// <summary>
        /// Sets of the list indices referenced by exported objects. Their counts and order decide
        /// the compacted indices.
        /// </summary>
        private class ExportHints {
            /// <summary>
            /// Only the keys matter; every value set in this class is true.
            /// </summary>
            public Dictionary<int, bool> usedBrushes = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedPens = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedShadows = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedFonts = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedImages = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Rewrites bound symbol keys to the importing project's keys. A key missing from the table
        /// throws. Blocks are then imported in the same order ExportBlocks wrote them.
        /// </summary>
        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable) {
            // Keywordliste durch neue Keys aus dem absorbierenden Projekt ersetzen...
            for (int i = 0; i < _images.Count; ++i) {
                // Only bound symbols carry a resource key to rewrite; unbound ones are left as
                // they are.
                var sd = _images[i];
                if (sd.IsBound) {
                    // The integer part of the old key is looked up in the table, and a new
                    // resource key is built from the mapped value.
                    sd.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[Tools.GetIntKey(sd.SymbolKey)]);
                    _images[i] = sd;
                }
            }
            // Without a source stream only the symbol keys are rewritten, and the block offsets
            // keep their old values.
            if (source == null) {
                return;
            }

            if (_keyBlockOffset >= 0) {
                // Each block that existed at export time is read from the stream in turn, and its
                // new offset replaces the old one.
                _keyBlockOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
            if (_brushRefOffset >= 0) {
                _brushRefOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
            if (_penRefOffset >= 0) {
                _penRefOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
            if (_shadowRefOffset >= 0) {
                _shadowRefOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
            if (_fontRefOffset >= 0) {
                _fontRefOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
            if (_imageRefOffset >= 0) {
                _imageRefOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(_owner.Key), false);
            }
        }

        /// <summary>
        /// Collects the used style indices, always including each last-used index, and exports the
        /// symbol resources once per key.
        /// </summary>
        public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List <IProjectMember> exportedMembers) {
            ExportHints eh = new ExportHints();
            _layer.ReadLock();
            // The last-used indices are marked first, so they survive compaction even when no
            // object uses them.
            eh.usedBrushes[_lastBrushUsed] = true;
            eh.usedPens[_lastPenUsed] = true;
            eh.usedShadows[_lastShadowUsed] = true;
            eh.usedFonts[_lastFontUsed] = true;
            eh.usedImages[_lastImageUsed] = true;
            // Deleted and grouped slots are skipped, so their styles count only if another object
            // or a last-used index refers to them.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                if (_layer.IsDeletedOrGrouped_Impl(i)) {
                    continue;
                }
                int idx = GetBrushIndex(i);
                // Indices outside the list, including -1, are not marked.
                if (idx >= 0 && idx < _brushes.Count) {
                    eh.usedBrushes[idx] = true;
                }
                idx = GetPenIndex(i);
                if (idx >= 0 && idx < _pens.Count) {
                    eh.usedPens[idx] = true;
                }
                idx = GetShadowIndex(i);
                if (idx >= 0 && idx < _shadows.Count) {
                    eh.usedShadows[idx] = true;
                }
                idx = GetFontIndex(i);
                if (idx >= 0 && idx < _fonts.Count) {
                    eh.usedFonts[idx] = true;
                }
                idx = GetImageIndex(i);
                if (idx >= 0 && idx < _images.Count) {
                    eh.usedImages[idx] = true;
                }
            }
            // The hints are handed back to the caller for SaveTo, CreateXml, ExportBlocks and
            // DuplicateBlocks.
            exportHints = eh;
            // A null destination only computes the hints and exports no resources.
            if (destination == null) {
                return;
            }
            for (int i = 0; i < _images.Count; ++i) {
                if (!eh.usedImages.ContainsKey(i)) {
                    continue;
                }
                var sd = _images[i];
                if (!sd.IsBound) {
                    _owner.Project.BindSymbol(ref sd);
                    _images[i] = sd;
                }
                // A key already in the table is not exported again, and it is added after its
                // first export.
                if (!exportedKeyTable.ContainsKey(sd.SymbolKey)) {
                    _owner.Project.ExportResource(sd.SymbolKey, destination);
                    exportedKeyTable[sd.SymbolKey] = null;
                    if (exportedMembers != null) {
                        exportedMembers.Add((IProjectMember)_owner.Project.GetResource(sd.SymbolKey));
                    }
                }
            }
        }

        /// <summary>
        /// Blocks are written in a fixed order (keys, brush, pen, shadow, font, image) that both
        /// FinishImport methods must follow.
        /// </summary>
        public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints) {
            TestRealloc(); // make sure everything is saved
            ExportHints eh = (ExportHints)exportHints;
            if (_keyBlockOffset >= 0) {
                // The key block is always exported without remapping, because it holds object
                // keys, not style indices.
                _owner.Project.ExportBlock(destination, objectOrder, 4, _keyBlockOffset, true, 255, _owner.Key);
            }
            if (_brushRefOffset >= 0) {
                // When some styles are dropped, the stored indices are remapped to compacted
                // positions. For example, with used {0, 2} of 3, index 2 becomes 1.
                if (eh.usedBrushes.Count < _brushes.Count) {
                    int[] map = null;
                    map = new int[_brushes.Count];
                    int idx = 0;
                    for (int i = 0; i < _brushes.Count; ++i) {
                        if (eh.usedBrushes.ContainsKey(i)) {
                            // Unused positions keep the default 0 in the map, while used positions
                            // get consecutive values.
                            map[i] = idx++;
                        }
                    }
                    _owner.Project.ExportBlockRewriting(destination, objectOrder, 4, _brushRefOffset, BLOCKCODE_KEYS, map, true, 255, _owner.Key);
                } else {
                    _owner.Project.ExportBlock(destination, objectOrder, 4, _brushRefOffset, true, 255, _owner.Key);
                }
            }
            if (_penRefOffset >= 0) {
                if (eh.usedPens.Count < _pens.Count) {
                    int[] map = null;
                    map = new int[_pens.Count];
                    int idx = 0;
                    for (int i = 0; i < _pens.Count; ++i) {
                        if (eh.usedPens.ContainsKey(i)) {
                            map[i] = idx++;
                        }
                    }
                    _owner.Project.ExportBlockRewriting(destination, objectOrder, 4, _penRefOffset, BLOCKCODE_KEYS, map, true, 255, _owner.Key);
                } else {
                    _owner.Project.ExportBlock(destination, objectOrder, 4, _penRefOffset, true, 255, _owner.Key);
                }
            }
            if (_shadowRefOffset >= 0) {
                if (eh.usedShadows.Count < _shadows.Count) {
                    int[] map = null;
                    map = new int[_shadows.Count];
                    int idx = 0;
                    for (int i = 0; i < _shadows.Count; ++i) {
                        if (eh.usedShadows.ContainsKey(i)) {
                            map[i] = idx++;
                        }
                    }
                    _owner.Project.ExportBlockRewriting(destination, objectOrder, 4, _shadowRefOffset, BLOCKCODE_KEYS, map, true, 255, _owner.Key);
                } else {
                    _owner.Project.ExportBlock(destination, objectOrder, 4, _shadowRefOffset, true, 255, _owner.Key);
                }
            }
            if (_fontRefOffset >= 0) {
                if (eh.usedFonts.Count < _fonts.Count) {
                    int[] map = null;
                    map = new int[_fonts.Count];
                    int idx = 0;
                    for (int i = 0; i < _fonts.Count; ++i) {
                        if (eh.usedFonts.ContainsKey(i)) {
                            map[i] = idx++;
                        }
                    }
                    _owner.Project.ExportBlockRewriting(destination, objectOrder, 4, _fontRefOffset, BLOCKCODE_KEYS, map, true, 255, _owner.Key);
                } else {
                    _owner.Project.ExportBlock(destination, objectOrder, 4, _fontRefOffset, true, 255, _owner.Key);
                }
            }
            if (_imageRefOffset >= 0) {
                if (eh.usedImages.Count < _images.Count) {
                    int[] map = null;
                    map = new int[_images.Count];
                    int idx = 0;
                    for (int i = 0; i < _images.Count; ++i) {
                        if (eh.usedImages.ContainsKey(i)) {
                            map[i] = idx++;
                        }
                    }
                    _owner.Project.ExportBlockRewriting(destination, objectOrder, 4, _imageRefOffset, BLOCKCODE_KEYS, map, true, 255, _owner.Key);
                } else {
                    _owner.Project.ExportBlock(destination, objectOrder, 4, _imageRefOffset, true, 255, _owner.Key);
                }
            }
        }

        public unsafe void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints) {
            TestRealloc(); // make sure everything is saved
            ObjectRenderer copyRenderer = (ObjectRenderer)copiedRenderer;
            ExportHints eh = (ExportHints)exportHints;
            if (_keyBlockOffset >= 0) {
                // The target block holds one slot per copied object and never fewer than two
                // slots.
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                // For example, one copied object gives header + 4 bytes, which is raised to header
                // + 8.
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._keyBlockOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                // The block is filled through a stream over the copy's new block, using the same
                // export path as ExportBlocks.
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._keyBlockOffset, copyRenderer._owner.Key, false, null)) {
                    _owner.Project.ExportBlock(stream, objectOrder, 4, _keyBlockOffset, false, 255, _owner.Key);
                }
            }
            if (_brushRefOffset >= 0) {
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._brushRefOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._brushRefOffset, copyRenderer._owner.Key, false, null)) {
                    if (eh.usedBrushes.Count < _brushes.Count) {
                        int[] map = null;
                        map = new int[_brushes.Count];
                        int idx = 0;
                        for (int i = 0; i < _brushes.Count; ++i) {
                            if (eh.usedBrushes.ContainsKey(i)) {
                                map[i] = idx++;
                            }
                        }
                        _owner.Project.ExportBlockRewriting(stream, objectOrder, 4, _brushRefOffset, BLOCKCODE_KEYS, map, false, 255, _owner.Key);
                    } else {
                        _owner.Project.ExportBlock(stream, objectOrder, 4, _brushRefOffset, false, 255, _owner.Key);
                    }
                }
            }
            if (_penRefOffset >= 0) {
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._penRefOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._penRefOffset, copyRenderer._owner.Key, false, null)) {
                    if (eh.usedPens.Count < _pens.Count) {
                        int[] map = null;
                        map = new int[_pens.Count];
                        int idx = 0;
                        for (int i = 0; i < _pens.Count; ++i) {
                            if (eh.usedPens.ContainsKey(i)) {
                                map[i] = idx++;
                            }
                        }
                        _owner.Project.ExportBlockRewriting(stream, objectOrder, 4, _penRefOffset, BLOCKCODE_KEYS, map, false, 255, _owner.Key);
                    } else {
                        _owner.Project.ExportBlock(stream, objectOrder, 4, _penRefOffset, false, 255, _owner.Key);
                    }
                }
            }
            if (_shadowRefOffset >= 0) {
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._shadowRefOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._shadowRefOffset, copyRenderer._owner.Key, false, null)) {
                    if (eh.usedShadows.Count < _shadows.Count) {
                        int[] map = null;
                        map = new int[_shadows.Count];
                        int idx = 0;
                        for (int i = 0; i < _shadows.Count; ++i) {
                            if (eh.usedShadows.ContainsKey(i)) {
                                map[i] = idx++;
                            }
                        }
                        _owner.Project.ExportBlockRewriting(stream, objectOrder, 4, _shadowRefOffset, BLOCKCODE_KEYS, map, false, 255, _owner.Key);
                    } else {
                        _owner.Project.ExportBlock(stream, objectOrder, 4, _shadowRefOffset, false, 255, _owner.Key);
                    }
                }
            }
            if (_fontRefOffset >= 0) {
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._fontRefOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._fontRefOffset, copyRenderer._owner.Key, false, null)) {
                    if (eh.usedFonts.Count < _fonts.Count) {
                        int[] map = null;
                        map = new int[_fonts.Count];
                        int idx = 0;
                        for (int i = 0; i < _fonts.Count; ++i) {
                            if (eh.usedFonts.ContainsKey(i)) {
                                map[i] = idx++;
                            }
                        }
                        _owner.Project.ExportBlockRewriting(stream, objectOrder, 4, _fontRefOffset, BLOCKCODE_KEYS, map, false, 255, _owner.Key);
                    } else {
                        _owner.Project.ExportBlock(stream, objectOrder, 4, _fontRefOffset, false, 255, _owner.Key);
                    }
                }
            }
            if (_imageRefOffset >= 0) {
                long blockSize = 4 * ((long)objectOrder.Count) + sizeof(RGX_BlockHeader);
                if (blockSize < sizeof(RGX_BlockHeader) + 8) {
                    blockSize = sizeof(RGX_BlockHeader) + 8;
                }
                copyRenderer._imageRefOffset = copyRenderer._owner.Project.AllocateBlock(Tools.GetIntKey(copyRenderer._owner.Key), blockSize);
                using (var stream = new CacheBlockStream((Project)copyRenderer._owner.Project, copyRenderer._imageRefOffset, copyRenderer._owner.Key, false, null)) {
                    if (eh.usedImages.Count < _images.Count) {
                        int[] map = null;
                        map = new int[_images.Count];
                        int idx = 0;
                        for (int i = 0; i < _images.Count; ++i) {
                            if (eh.usedImages.ContainsKey(i)) {
                                map[i] = idx++;
                            }
                        }
                        _owner.Project.ExportBlockRewriting(stream, objectOrder, 4, _imageRefOffset, BLOCKCODE_KEYS, map, false, 255, _owner.Key);
                    } else {
                        _owner.Project.ExportBlock(stream, objectOrder, 4, _imageRefOffset, false, 255, _owner.Key);
                    }
                }
            }

            // The copy's new offsets are then published to its saved record; a copy with a
            // negative write-back offset skips this step.
            copyRenderer.WriteBack();
        }

        /// <summary>
        /// Publishes this renderer's current block offsets to its saved record, either through XML
        /// paths or by patching the binary header.
        /// </summary>
        private unsafe void WriteBack() {
            // An unlinked renderer has no saved record to update.
            if (_writeBackInternalOffset < 0) {
                return;
            }
            // For XML storage all six offsets are sent, including any that are negative.
            if (_owner.StoredInXml) {
                var updates = new Dictionary<string, long>();
                updates[XmlTools.CreateDataBlockXPath(this, "objectKeys")] = _keyBlockOffset;
                updates[XmlTools.CreateDataBlockXPath(this, "brushes")] = _brushRefOffset;
                updates[XmlTools.CreateDataBlockXPath(this, "pens")] = _penRefOffset;
                updates[XmlTools.CreateDataBlockXPath(this, "symbols")] = _imageRefOffset;
                updates[XmlTools.CreateDataBlockXPath(this, "fonts")] = _fontRefOffset;
                updates[XmlTools.CreateDataBlockXPath(this, "shadows")] = _shadowRefOffset;
                _owner.Project.UpdateXmlOffsets(_owner.DataOffset, _owner.Key, updates);
                return;
            }

            long offset = _owner.DataOffset;
            RGX_ObjectRenderer rgx_oread;
            Project project = (Project)_owner.Project;
            // Reverts the header region first so the read picks up the stored bytes before they
            // are patched.
            project.Revert(offset, _writeBackInternalOffset, sizeof(RGX_ObjectRenderer), _owner.Key);
            project.ReadTo(offset, _writeBackInternalOffset, &rgx_oread, sizeof(RGX_ObjectRenderer), _owner.Key);
            // Only the six offsets are replaced; the counts and last-used indices read from the
            // record keep their stored values.
            rgx_oread.BrushRefBlockOffset = _brushRefOffset;
            rgx_oread.FontRefBlockOffset = _fontRefOffset;
            rgx_oread.ImageRefBlockOffset = _imageRefOffset;
            rgx_oread.KeyBlockOffset = _keyBlockOffset;
            rgx_oread.PenRefBlockOffset = _penRefOffset;
            rgx_oread.ShadowRefBlockOffset = _shadowRefOffset;
            project.WriteFrom(offset, _writeBackInternalOffset, &rgx_oread, sizeof(RGX_ObjectRenderer), _owner.Key);
            // Only the header bytes are saved, not the surrounding owner data.
            project.Save(offset, _writeBackInternalOffset, sizeof(RGX_ObjectRenderer), _owner.Key);
        }
        #endregion

        #region cleanup

        /// <summary>
        /// Clears the style lists. Later parameter calls throw ObjectDisposedException through the
        /// _disposed flag.
        /// </summary>
        public void Dispose() {
            // Events are deregistered first. The block offsets are left as they are, so Revert and
            // Destroy handle blocks before calling this.
            DeregisterEvents();
            _brushes = null;
            _pens = null;
            _images = null;
            _shadows = null;
            _fonts = null;
            _disposed = true;
            GC.SuppressFinalize(this);
        }
        #endregion

        #region funcs

        /// <summary>
        /// Checks block size first, because an object index beyond the allocated slots would read
        /// outside the block.
        /// </summary>
        private unsafe bool KeyOkay(int objectIndex) {
            TestRealloc(); // Ensure proper block size
            // For example, slot 3 reads header + 12 from the key block and compares it with the
            // layer's key for unsorted index 3.
            int keyvalue = _owner.Project.ReadInt(_keyBlockOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
            return keyvalue == _layer.UnsortedIndexToKey_Impl(objectIndex);
        }

        /// <summary>
        /// A key mismatch gives -1, which means "use the element's own style".
        /// </summary>
        private unsafe int GetBrushIndex(int objectIndex) {
            if (!KeyOkay(objectIndex)) {
                return -1;
            }
            // Returns the raw stored value, which can still be -1 for an unset slot even when the
            // key matches.
            return _owner.Project.ReadInt(_brushRefOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
        }

        private unsafe int GetPenIndex(int objectIndex) {
            if (!KeyOkay(objectIndex)) {
                return -1;
            }
            // Same key check and slot layout as GetBrushIndex, on the pen block.
            return _owner.Project.ReadInt(_penRefOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
        }

        private unsafe int GetShadowIndex(int objectIndex) {
            if (!KeyOkay(objectIndex)) {
                return -1;
            }
            // Same key check and slot layout, on the shadow block.
            return _owner.Project.ReadInt(_shadowRefOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
        }

        private unsafe int GetFontIndex(int objectIndex) {
            if (!KeyOkay(objectIndex)) {
                return -1;
            }
            // Same key check and slot layout, on the font block.
            return _owner.Project.ReadInt(_fontRefOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
        }

        private unsafe int GetImageIndex(int objectIndex) {
            if (!KeyOkay(objectIndex)) {
                return -1;
            }
            // Same key check and slot layout, on the symbol block.
            return _owner.Project.ReadInt(_imageRefOffset, sizeof(RGX_BlockHeader) + 4 * ((long)objectIndex), _owner.Key);
        }

        #endregion

        /// <summary>
        /// Sets up one slot each for brush, pen, shadow and font. A stored index takes priority
        /// over the element's own style.
        /// </summary>
        public void InitAttributes(DrawManager dm, int unsortedIndex, ILayoutElement element) {
            if (_disposed) {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            // One slot per style type is initialized, and slot 0 receives the current object's
            // style. Symbols are not set up here; DrawImage handles image objects.
            dm.InitBrushes(1);
            int brushIndex = GetBrushIndex(unsortedIndex);
            if (brushIndex >= 0) {
                dm.SetupBrush(0, GetBrushDescription(brushIndex, unsortedIndex));
            } else if (element is FilledLayoutElement) {
                dm.SetupBrush(0, ((FilledLayoutElement)element).Brush);
            }
            dm.InitPens(1);
            int penIndex = GetPenIndex(unsortedIndex);
            // Stored pens come from the list as they are; the element's pen is used directly,
            // without the fixation conversion that GetPenDescription applies.
            if (penIndex >= 0) {
                dm.SetupPen(0, GetPenDescription(penIndex, unsortedIndex));
            } else if (element is DrawnLayoutElement) {
                dm.SetupPen(0, ((DrawnLayoutElement)element).Pen);

            }
            dm.InitShadows(1);
            int shadowIndex = GetShadowIndex(unsortedIndex);
            // Shadows follow the same order: stored entry first, then the drawn element's shadow.
            if (shadowIndex >= 0) {
                dm.SetupShadow(0, GetShadowDescription(shadowIndex, unsortedIndex));
            } else if (element is DrawnLayoutElement) {
                dm.SetupShadow(0, ((DrawnLayoutElement)element).Shadow);

            }
            dm.InitFonts(1);
            int fontIndex = GetFontIndex(unsortedIndex);
            // Fonts fall back to the text element's own font when no stored index exists.
            if (fontIndex >= 0) {
                dm.SetupFont(0, GetFontDescription(fontIndex, unsortedIndex));
            } else if (element is TextElement) {
                dm.SetupFont(0, ((TextElement)element).Font);
            }
        }

        internal void DrawImage(DrawManager dm, PointF[] pts, ImageElement element) {
            // A stored symbol overrides the element's image. Without one, the element draws with
            // its own resource, alpha and colors.
            int idx = GetImageIndex(element.UnsortedIndex);
            if (idx >= 0) {
                var sym = GetSymbolDescription(idx, element.UnsortedIndex);
                Color tc = sym.VariableColor;
                Color sc = sym.Color;
                // With UsesOriginalColor, or without a variable color, the source color is used as
                // the target color too, so the image is not recolored.
                if (sym.UsesOriginalColor || !sym.UsesVariableColor) {
                    sc = sym.VariableColor;
                }
                // Raw image bytes take precedence over the symbol's resource key.
                if (sym.RawImage != null) {
                    using (MemoryStream ms = new MemoryStream(sym.RawImage)) {
                        dm.DrawLayoutImage(ms, pts, (int)sym.Alpha, sym.TransparentColor, tc, sc);
                    }
                } else {
                    var res = _owner.Project.GetResource(sym.SymbolKey);
                    // A missing resource draws nothing.
                    if (res != null) {
                        using (Stream stream = res.ResourceStream) {
                            dm.DrawLayoutImage(stream, pts, (int)sym.Alpha, sym.TransparentColor, tc, sc);
                        }
                    }
                }
            } else {

                // The element's source and target colors are passed in that order, without the
                // recoloring rule applied to stored symbols.
                var res = element.ImageResource;
                if (res != null) {
                    using (Stream stream = res.ResourceStream) {
                        dm.DrawLayoutImage(stream, pts, (int)element.Alpha, element.TransparentColor, element.SourceColor, element.TargetColor);
                    }
                }
            }
        }

        /// <summary>
        /// No per-object layout rectangles are offered; GetLayoutRectangle throws
        /// NotSupportedException.
        /// </summary>
        public bool SupportsRectangle { get { return false; } }

        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem) {
            throw new NotSupportedException();
        }

        public void GetUsedResources(Dictionary<string, bool> usedResources) {
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {           // über alle physikalischen Objekte der referenzierten Layer
                if (_layer.IsDeleted_Impl(i)) {
                    continue;
                }
                // Only symbols referenced by undeleted objects are collected; grouped members are
                // included, because only deletion is checked.
                int idx = GetImageIndex(i);
                if (idx >= 0 && idx < _images.Count) {
                    var sd = _images[idx];
                    if (!sd.IsBound) {
                        _owner.Project.BindSymbol(ref sd);
                        _images[idx] = sd;
                    }
                    // Keys go into a shared dictionary, so repeated symbols collapse into one
                    // entry.
                    usedResources[sd.SymbolKey] = true;
                }
            }
            // The last-used symbol always counts as used. This requires the symbol list to be
            // non-empty.
            var sd2 = _images[_lastImageUsed];
            if (!sd2.IsBound) {
                _owner.Project.BindSymbol(ref sd2);
                _images[_lastImageUsed] = sd2;
            }
            usedResources[sd2.SymbolKey] = true;
        }

        #region new pen/brush/symbol attribute queries

        /// <summary>
        /// The three Uses properties all report false.
        /// </summary>
        public bool UsesIndividualPens { get { return false; } }

        public bool UsesIndividualBrushes { get { return false; } }

        public bool UsesIndividualSymbols { get { return false; } }

        public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation) {
            // The out flag returned by LayoutToGeo is discarded.
            bool dummy;
            return Map.LayoutToGeo(projection, transformation, labelPoint, out dummy);
        }

        /// <summary>
        /// Copies each object's effective style into its layout element. The _I keys are used
        /// because i is an unsorted index.
        /// </summary>
        internal void SaveDefaultSettings(DefaultSaveLoadFlags what) {
            // Deleted slots are skipped, and grouped members are included.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                if (_layer.IsDeleted_Impl(i)) {
                    continue;
                }
                var le = _layer.GetElement_Unsorted_Impl(i);
                // Each flag is tested as a bit, so several style kinds can be copied in one call.
                if (((int)what & (int)DefaultSaveLoadFlags.Shadow) != 0 && le is DrawnLayoutElement) {
                    ((DrawnLayoutElement)le).Shadow = (ShadowDescription)GetParameter("SHADOW_I", i);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Brushes) != 0 && le is FilledLayoutElement) {
                    ((FilledLayoutElement)le).Brush = (BrushDescription)GetParameter("BRUSH_I", i);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Pens) != 0 && le is DrawnLayoutElement) {
                    ((DrawnLayoutElement)le).Pen = (PenDescription)GetParameter("PEN_I", i);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Symbols) != 0 && le is ImageElement) {
                    ((ImageElement)le).SettingsAsSymbol = (SymbolDescription)GetParameter("IMAGE_I", i);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Fonts) != 0 && le is TextElement) {
                    ((TextElement)le).Font = (FontDescription)GetParameter("FONT_I", i);
                }
            }
        }

        /// <summary>
        /// The reverse direction: reapplies the element styles through SetParameter, with one
        /// transaction per call.
        /// </summary>
        internal void LoadDefaultSettings(DefaultSaveLoadFlags what) {
            // Each call uses the _I key without a third parameter, so the element's style is
            // applied with UpdateFlags.All.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i) {
                if (_layer.IsDeleted_Impl(i)) {
                    continue;
                }
                var le = _layer.GetElement_Unsorted_Impl(i);
                if (((int)what & (int)DefaultSaveLoadFlags.Shadow) != 0 && le is DrawnLayoutElement) {
                    SetParameter("SHADOW_I", i, ((DrawnLayoutElement)le).Shadow);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Brushes) != 0 && le is FilledLayoutElement) {
                    SetParameter("BRUSH_I", i, ((FilledLayoutElement)le).Brush);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Pens) != 0 && le is DrawnLayoutElement) {
                    SetParameter("PEN_I", i, ((DrawnLayoutElement)le).Pen);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Symbols) != 0 && le is ImageElement) {
                    SetParameter("IMAGE_I", i, ((ImageElement)le).SettingsAsSymbol);
                }
                if (((int)what & (int)DefaultSaveLoadFlags.Fonts) != 0 && le is TextElement) {
                    SetParameter("FONT_I", i, ((TextElement)le).Font);
                }
            }
        }

        /// <summary>
        /// Attribute queries through GetParameter are supported.
        /// </summary>
        public bool SupportsAttributeQuery { get { return true; } }
        #endregion


        #region XML IO

        public void UpdateReferences() {
            // nothing to do
        }

        public ushort GetMinimumVersion(bool keepLow) {
            // The minimum format version is fixed and does not depend on keepLow.
            return 0x0100;
        }

        /// <summary>
        /// With saveBlocks the renderer is linked for write-back, so later reallocations update the
        /// XML offsets.
        /// </summary>
        public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints) {
            // sorgt dafür, dass alle Block wieder in die Datenbasis geschrieben werden
            if (saveBlocks) {
                WriteBackInternalOffset = 1;
            }
            var hints = (ExportHints)exportHints;
            XmlElement xelem = xmlDoc.CreateElement("objectRenderer");
            // Local copies are compacted, so the live last-used fields stay unchanged after an
            // export.
            int lastBrushUsed_ = _lastBrushUsed;
            int lastPenUsed_ = _lastPenUsed;
            int lastImageUsed_ = _lastImageUsed;
            int lastFontUsed_ = _lastFontUsed;
            int lastShadowUsed_ = _lastShadowUsed;
            if (hints != null) {
                if (hints.usedBrushes != null) {
                    // Same compaction of the last-used indices as in SaveTo.
                    for (int i = lastBrushUsed_; i >= 0; --i) {
                        if (!hints.usedBrushes.ContainsKey(i)) {
                            lastBrushUsed_--;
                        }
                    }
                }
                if (hints.usedPens != null) {
                    for (int i = lastPenUsed_; i >= 0; --i) {
                        if (!hints.usedPens.ContainsKey(i)) {
                            lastPenUsed_--;
                        }
                    }
                }
                if (hints.usedImages != null) {
                    for (int i = lastImageUsed_; i >= 0; --i) {
                        if (!hints.usedImages.ContainsKey(i)) {
                            lastImageUsed_--;
                        }
                    }
                }
                if (hints.usedFonts != null) {
                    for (int i = lastFontUsed_; i >= 0; --i) {
                        if (!hints.usedFonts.ContainsKey(i)) {
                            lastFontUsed_--;
                        }
                    }
                }
                if (hints.usedShadows != null) {
                    for (int i = lastShadowUsed_; i >= 0; --i) {
                        if (!hints.usedShadows.ContainsKey(i)) {
                            lastShadowUsed_--;
                        }
                    }
                }
            }
            xelem.SetAttribute("lastBrush", XmlTools.Format(lastBrushUsed_));
            xelem.SetAttribute("lastPen", XmlTools.Format(lastPenUsed_));
            xelem.SetAttribute("lastShadow", XmlTools.Format(lastShadowUsed_));
            xelem.SetAttribute("lastFont", XmlTools.Format(lastFontUsed_));
            xelem.SetAttribute("lastSymbol", XmlTools.Format(lastImageUsed_));
            // Block offsets are written as data block children named as LoadData and the
            // write-back XPaths expect.
            if (_keyBlockOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_keyBlockOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "objectKeys", _keyBlockOffset));
            }
            if (_brushRefOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_brushRefOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "brushes", _brushRefOffset));
            }
            if (_penRefOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_penRefOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "pens", _penRefOffset));
            }
            if (_shadowRefOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_shadowRefOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "shadows", _shadowRefOffset));
            }
            if (_fontRefOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_fontRefOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "fonts", _fontRefOffset));
            }
            if (_imageRefOffset >= 0) {
                if (saveBlocks) {
                    _owner.Project.Save(_imageRefOffset, _owner.Key);
                }
                xelem.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "symbols", _imageRefOffset));
            }
            // Style children are written as brush, pen, symbol, font, shadow. LoadData selects
            // each kind by name, so only the order within one kind sets the list indices.
            for (int i = 0; i < _brushes.Count; ++i) {
                if (hints != null && !hints.usedBrushes.ContainsKey(i)) {
                    continue;
                }
                xelem.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _brushes[i]));
            }
            for (int i = 0; i < _pens.Count; ++i) {
                if (hints != null && !hints.usedPens.ContainsKey(i)) {
                    continue;
                }
                xelem.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _pens[i]));
            }
            for (int i = 0; i < _images.Count; ++i) {
                if (hints != null && !hints.usedImages.ContainsKey(i)) {
                    continue;
                }
                // Writing the symbol may bind it, so the updated description is stored back.
                SymbolDescription sd = _images[i];
                xelem.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref sd, (Project)_owner.Project));
                _images[i] = sd;
            }
            for (int i = 0; i < _fonts.Count; ++i) {
                if (hints != null && !hints.usedFonts.ContainsKey(i)) {
                    continue;
                }
                xelem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", _fonts[i]));
            }
            for (int i = 0; i < _shadows.Count; ++i) {
                if (hints != null && !hints.usedShadows.ContainsKey(i)) {
                    continue;
                }
                xelem.AppendChild(XmlTools.CreateShadowElement(xmlDoc, "shadow", _shadows[i]));
            }
            return xelem;
        }

        /// <summary>
        /// XML counterpart of FinishImport. Blocks are located by element name instead of stream
        /// order.
        /// </summary>
        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue) {
            // Keywordliste durch neue Keys aus dem absorbierenden Projekt ersetzen...
            for (int i = 0; i < _images.Count; ++i) {
                // Same key rewrite as in the stream variant of FinishImport.
                var sd = _images[i];
                if (sd.IsBound) {
                    sd.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[Tools.GetIntKey(sd.SymbolKey)]);
                    _images[i] = sd;
                }
            }
            // Without a source stream only the symbol keys are rewritten.
            if (source == null) {
                return;
            }

            if (_keyBlockOffset >= 0) {
                // ImportXmlDataBlock locates each block by its child element name and returns the
                // block's new offset.
                _keyBlockOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "objectKeys", pathQueue, source, _owner.Key);
            }
            if (_brushRefOffset >= 0) {
                _brushRefOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "brushes", pathQueue, source, _owner.Key);
            }
            if (_penRefOffset >= 0) {
                _penRefOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "pens", pathQueue, source, _owner.Key);
            }
            if (_shadowRefOffset >= 0) {
                _shadowRefOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "shadows", pathQueue, source, _owner.Key);
            }
            if (_fontRefOffset >= 0) {
                _fontRefOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "fonts", pathQueue, source, _owner.Key);
            }
            if (_imageRefOffset >= 0) {
                _imageRefOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "symbols", pathQueue, source, _owner.Key);
            }
        }

        /// <summary>
        /// No blocks are freed and no offsets are reported here.
        /// </summary>
        public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates) {
            // nothing to do here
        }
        #endregion
    }
}
