using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using ThreadSync = SymeLor.GeoMarketing.Shared.ThreadSync;
using Tools = SymeLor.GeoMarketing.Shared.Tools;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// base class for all renderers
    /// </summary>
    public abstract class RendererBase : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region members

        /// <summary>
        /// project member owning this renderer
        /// </summary>
        protected ProjectMember _owner;

        /// <summary>
        /// map layer this renderer is attached to (may be null)
        /// </summary>
        protected MapLayer _mapLayer;

        /// <summary>
        /// layer holding the geodata
        /// </summary>
        protected Layer _layer;

        /// <summary>
        /// set once the renderer was disposed
        /// </summary>
        protected bool _disposed;

        /// <summary>
        /// brushes used by this renderer
        /// </summary>
        protected List<BrushDescription> _brushes;

        /// <summary>
        /// pens used by this renderer
        /// </summary>
        protected List<PenDescription> _pens;

        /// <summary>
        /// symbols used by this renderer
        /// </summary>
        protected List<SymbolDescription> _symbols;

        /// <summary>
        /// offset used for writing back registry data
        /// </summary>
        protected long _writeBackInternalOffset;

        public abstract IBackendRenderer CreateCopy(IMapLayer forMapLayer);

        public abstract void Destroy();

        public abstract object GetParameter(string paramKey, params object[] keys);

        public abstract ushort Type { get; }

        public abstract void SetParameter(string paramKey, params object[] parameters);

        protected abstract int GetBrushIndex(int objectIndex);

        public abstract int GetPenIndex(int objectIndex);

        internal abstract int GetSymbolIndex(int objectIndex);

        public abstract int GetDataSize(object exportHints);

        public abstract void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints);

        public abstract IMemento CreateMemento();

        public abstract void RestoreState(IMemento memento);

        public abstract bool LegendUpdate();

        public abstract MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale);

        protected abstract void UpdateChildAttributes();

        public abstract XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints);

        public abstract void TestRealloc(Dictionary<string, long> updates);

        /// <summary>
        /// constructor used when reading a renderer
        /// </summary>
        /// <param name="owner">owning project member</param>
        /// <param name="mapLayer">map layer of this renderer</param>
        /// <param name="br">reader with renderer data</param>
        /// <param name="writeBackOffset">offset for writing back</param>
        public RendererBase(ProjectMember owner, MapLayer mapLayer, BinaryReader br, long writeBackOffset)
        {
            _owner = owner;
            _mapLayer = mapLayer;
            // The layer is the owner itself when the owner is a Layer. Otherwise it is taken from
            // the map layer, which must then be non-null.
            if (_owner is Layer)
                _layer = (Layer)owner;
            else
                _layer = (Layer)_mapLayer.Layer;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _symbols = new List<SymbolDescription>();
            _writeBackInternalOffset = writeBackOffset;
            _disposed = false;
        }

        /// <summary>
        /// constructor used when creating a new renderer
        /// </summary>
        /// <param name="owner">owning project member</param>
        /// <param name="mapLayer">map layer of this renderer</param>
        public RendererBase(ProjectMember owner, MapLayer mapLayer)
        {
            _owner = owner;
            _mapLayer = mapLayer;
            if (_owner is Layer)
                _layer = (Layer)owner;
            else
                _layer = (Layer)_mapLayer.Layer;
            _brushes = new List<BrushDescription>();
            _pens = new List<PenDescription>();
            _symbols = new List<SymbolDescription>();
            // -1 marks a renderer that has no stored registry data to write back yet.
            _writeBackInternalOffset = -1;
            _disposed = false;
        }

        /// <summary>
        /// change path of the map layer, or of the layer if there is no map layer
        /// </summary>
        public object[] ChangePath
        {
            get
            {
                // The map layer's change path is preferred. The layer's path is used only without
                // a map layer.
                if (_mapLayer != null)
                    return _mapLayer.ChangePath;
                return _layer.ChangePath;
            }
        }

        /// <summary>
        /// all events are saved for replay
        /// </summary>
        public bool SaveForReplay(EventHub.EventType type)
        {
            return true;
        }

        /// <summary>
        /// initialize dependencies, nothing to do here
        /// </summary>
        public virtual void InitDependencies()
        {
        }

        /// <summary>
        /// retrieve the index of a brush, adding it if not yet known
        /// </summary>
        protected int GetInternalIndex(BrushDescription brush)
        {
            // Brushes are found by value equality, so adding an identical description reuses its
            // index and the list never holds duplicates.
            for (int i = 0; i < _brushes.Count; i++)
            {
                if (_brushes[i].Equals(brush))
                    return i;
            }
            // A memento is saved only when the list actually grows, so lookups of known brushes
            // leave no undo entry. A current transaction must exist at that point.
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _brushes.Add(brush);
            return _brushes.Count - 1;
        }

        /// <summary>
        /// retrieve a brush, the default brush for invalid indices
        /// </summary>
        protected BrushDescription GetBrushDescription(int index)
        {
            // Invalid indices, including -1, fall back to a fresh default rather than throwing.
            if (index < 0 || index >= _brushes.Count)
                return BrushDescription.CreateDefault();
            return _brushes[index];
        }

        /// <summary>
        /// retrieve the index of a pen, adding it if not yet known
        /// </summary>
        protected int GetInternalIndex(PenDescription pen)
        {
            for (int i = 0; i < _pens.Count; i++)
            {
                if (_pens[i].Equals(pen))
                    return i;
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _pens.Add(pen);
            return _pens.Count - 1;
        }

        /// <summary>
        /// retrieve a pen, the default pen for invalid indices
        /// </summary>
        protected internal PenDescription GetPenDescription(int index)
        {
            if (index < 0 || index >= _pens.Count)
                return PenDescription.CreateDefault();
            return _pens[index];
        }

        /// <summary>
        /// retrieve the index of a symbol, adding it if not yet known
        /// </summary>
        protected int GetInternalIndex(SymbolDescription symbol)
        {
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription sd = _symbols[i];
                // The comparison takes both descriptions by ref and may update the stored one, for
                // example its binding. The entry is written back whether or not it matched.
                if (_owner.Project.SymbolEqualsWithoutBinding(ref sd, ref symbol))
                {
                    _symbols[i] = sd;
                    return i;
                }
                _symbols[i] = sd;
            }
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);
            _symbols.Add(symbol);
            return _symbols.Count - 1;
        }

        /// <summary>
        /// retrieve a symbol, the default symbol for invalid indices
        /// </summary>
        protected SymbolDescription GetSymbolDescription(int index)
        {
            if (index < 0 || index >= _symbols.Count)
                return SymbolDescription.CreateDefault();
            return _symbols[index];
        }

        /// <summary>
        /// symbols to be used for the given skin item and scale
        /// </summary>
        internal virtual IList<SymbolDescription> GetSymbols(MapItem skinItem, float effectiveScale)
        {
            return _symbols;
        }

        /// <summary>
        /// set up the symbols of the draw manager
        /// </summary>
        protected virtual void InitSymbols(DrawManager dm)
        {
            InitSymbols(dm, null);
        }

        /// <summary>
        /// set up the symbols of the draw manager, combined with the sizes of an individual renderer if given
        /// </summary>
        protected void InitSymbols(DrawManager dm, IndividualRenderer individualRenderer)
        {
            float effectiveScale = Map.CalcScale(dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer);
            if (individualRenderer != null)
            {
                IList<SymbolDescription> sizes = individualRenderer.GetSymbols(dm.SkinItem as MapItem, effectiveScale);
                // The combined table holds every base symbol paired with every size, at index
                // sizes.Count * i + j. One more slot at the end holds the default symbol. Example:
                // 3 symbols and 2 sizes give slots 0-5 plus the default at 6.
                dm.InitSymbols(_symbols.Count * sizes.Count + 1);
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolDescription symbol = _symbols[i];
                    for (int j = 0; j < sizes.Count; j++)
                    {
                        SymbolDescription size = sizes[j];
                        // Only the size fields come from the individual renderer. Shape, colour
                        // and hotspot stay from the base symbol.
                        symbol.Size = size.Size;
                        symbol.MinSize = size.MinSize;
                        symbol.MaxSize = size.MaxSize;
                        symbol.Fixation = size.Fixation;
                        dm.SetupSymbol(sizes.Count * i + j, symbol, _owner.Project);
                    }
                }
                dm.SetupSymbol(_symbols.Count * sizes.Count, SymbolDescription.CreateDefault(), _owner.Project);
                return;
            }
            IList<SymbolDescription> symbols = GetSymbols(dm.SkinItem as MapItem, effectiveScale);
            // One extra slot is reserved at index symbols.Count for the default symbol, used for
            // indices outside the list.
            dm.InitSymbols(symbols.Count + 1);
            for (int i = 0; i < symbols.Count; i++)
                dm.SetupSymbol(i, symbols[i], _owner.Project);
            dm.SetupSymbol(symbols.Count, SymbolDescription.CreateDefault(), _owner.Project);
        }

        /// <summary>
        /// brushes to be used for the given skin item and scale
        /// </summary>
        protected virtual IList<BrushDescription> GetBrushes(MapItem themeItem, float effectiveScale)
        {
            return _brushes;
        }

        /// <summary>
        /// set up the brushes of the draw manager
        /// </summary>
        /// <returns>true if any brush actually paints something</returns>
        protected virtual bool InitBrushes(DrawManager dm)
        {
            IList<BrushDescription> brushes = GetBrushes(dm.SkinItem as MapItem, Map.CalcScale(dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer));
            dm.InitBrushes(brushes.Count);
            bool visible = false;
            for (int i = 0; i < brushes.Count; i++)
            {
                BrushDescription brush = brushes[i];
                dm.SetupBrush(i, brush);
                // A brush counts as visible unless it is solid with a fully transparent
                // foreground. If every brush is invisible, the brush pass is skipped.
                if (brush.Type != BrushType.Solid || brush.Foreground.A != 0)
                    visible = true;
            }
            return visible;
        }

        /// <summary>
        /// pens to be used for the given skin item and scale
        /// </summary>
        protected virtual IList<PenDescription> GetPens(MapItem skinItem, float effectiveScale)
        {
            return _pens;
        }

        /// <summary>
        /// set up the pens of the draw manager
        /// </summary>
        /// <returns>number of half parts in use, at least 1</returns>
        public virtual int InitPens(DrawManager dm)
        {
            return InitPens(dm, null);
        }

        /// <summary>
        /// set up the pens of the draw manager, combined with the sizes of an individual renderer if given
        /// </summary>
        /// <returns>number of half parts in use, at least 1</returns>
        protected int InitPens(DrawManager dm, IndividualRenderer individualRenderer)
        {
            float effectiveScale = Map.CalcScale(dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer);
            IList<PenDescription> pens = GetPens(dm.SkinItem as MapItem, effectiveScale);
            int halfPartCount = 0;
            if (individualRenderer != null)
            {
                IList<PenDescription> sizes = individualRenderer.GetPens(dm.SkinItem as MapItem, effectiveScale);
                // The pen table uses the same layout as the symbol table: pen i with size j sits
                // at sizes.Count * i + j, and the default pen comes last.
                dm.InitPens(pens.Count * sizes.Count + 1);
                for (int i = 0; i < pens.Count; i++)
                {
                    PenDescription pen = pens[i];
                    for (int j = 0; j < sizes.Count; j++)
                    {
                        PenDescription size = sizes[j];
                        pen.Size = size.Size;
                        pen.MinSize = size.MinSize;
                        pen.MaxSize = size.MaxSize;
                        pen.Fixation = size.Fixation;
                        int parts = dm.SetupPen(sizes.Count * i + j, pen);
                        // The half-part count is the largest over all pens, so every pass loop
                        // covers the pen with the most parts.
                        halfPartCount = Math.Max(halfPartCount, parts);
                    }
                }
                dm.SetupPen(pens.Count * sizes.Count, PenDescription.CreateDefault());
            }
            else
            {
                dm.InitPens(pens.Count + 1);
                for (int i = 0; i < pens.Count; i++)
                {
                    PenDescription pen = pens[i];
                    int parts = dm.SetupPen(i, pen);
                    halfPartCount = Math.Max(halfPartCount, parts);
                }
                dm.SetupPen(pens.Count, PenDescription.CreateDefault());
            }
            // At least one part is reported so callers run at least the single combined pass.
            return Math.Max(halfPartCount, 1);
        }

        /// <summary>
        /// visibility of an object in the map layer, or the default visibility of the layer if there is no map layer
        /// </summary>
        protected bool IsObjectVisible(int unsortedIndex)
        {
            // With a map layer, that map layer's visibility is used. Otherwise the layer's default
            // visibility applies.
            if (_mapLayer != null)
                return _mapLayer.IsObjectVisible_Impl(unsortedIndex);
            return _layer.IsObjectDefaultVisible_Impl(unsortedIndex);
        }
        #endregion

        #region helper routines
        
        /// <summary>
        /// draw polygons of a polygon or centroid layer with proper segmentation
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="segmentBlockOffset">felt for needed segsments</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="drawBrushes">draw the brush areas (where half part = -1)</param>
        /// <param name="halfPartIndex">draw the pens for this half part if >= 0</param>
        /// <param name="sortedIndices">if not null, only 'objectCount' objects contained in here are printable</param>
        private unsafe void DrawSegmentedPolygons(int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool drawBrushes, int halfPartIndex, int[] sortedIndices)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            RGX_SegmentReference sr = new RGX_SegmentReference();
            Layer baseLayer = _layer.BaseLayer;
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                // nextOffset is taken from the header before any child is read. Every skip path
                // jumps there, so a partially read object never misaligns the stream.
                long nextOffset = geodataOffset + h.ObjectSize;
                // Headers with a negative ObjectIndex are skipped without counting toward
                // objectCount. Only real objects use up the loop budget, so the tile count and the
                // stored objects can differ by such entries. The same rule holds in every reader
                // below.
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox) || !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                // sortedIndices must be ascending for BinarySearch. A negative result means the
                // index is absent, so the object is not printable.
                if((sortedIndices!=null) && (Array.BinarySearch(sortedIndices, objectIndex)<0))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                // An index of -1 tells DrawObject to skip that aspect. Brushes are painted only on
                // the brush pass, and pens only when a half part is given.
                int brushIndex = drawBrushes ? GetBrushIndex(objectIndex) : -1;
                int penIndex = (halfPartIndex < 0) ? -1 : GetPenIndex(objectIndex);
                drawManager.ClearObject(dmBuffer);
                if (drawManager.Cancelled)
                    return;
                // If the whole object is smaller than safeGeoDistance in both directions, only its
                // bounding box is drawn. This keeps tiny objects visible and avoids reading their
                // segments.
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    drawManager.DrawObject(penIndex, halfPartIndex, brushIndex, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    if (drawManager.Cancelled)
                        return;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    // Parts that fall outside the view, or where the projection is not continuous,
                    // are left out. The offset still advances by the part's full size so the next
                    // part header is found.
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    // A tiny part is replaced by its bounding box, just as a tiny object is, and
                    // is closed with EndPart so it stays a separate ring.
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int k = 0; k < ph.ChildCount; k++)
                    {
                        ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &sr, sizeof(RGX_SegmentReference), _layer.Key);
                        ((Project)_layer.Project).AddGeoSegment(drawManager, segmentBlockOffset, (uint)(sizeof(RGX_BlockHeader) + sr.Offset), sr.Length, (sr.Forward != 0), false, baseLayer.Key, dmBuffer);
                        geodataOffset += sizeof(RGX_SegmentReference);
                    }
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.DrawObject(penIndex, halfPartIndex, brushIndex, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// take DrawSegmentedPolygons and draw all data within bbox in all half parts
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="segmentBlockOffset">block with segment data</param>
        /// <param name="bbox">here everything has to be inside</param>
        /// <param name="drawManager">drawing describtion</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="drawBrushes">draw brushes (if false halfPartIndex is set to -1)</param>
        /// <param name="halfPartCount">how many half parts carry valid data</param>
        /// <param name="sortedIndices">if not null, only objects with unsorted indices contained in this array can be printed</param>
        protected unsafe void DrawSegmentedPolygons(long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool drawBrushes, int halfPartCount, int[] sortedIndices)
        {
            drawManager.LayerType = LayerType.Polygon;
            // skip if no brushes and no pens need to be drawed
            if (!drawBrushes && halfPartCount==0)
            {
                return;
            }
            if (_layer.UseTiles_Impl)
            {
                // read tiles individually and draw polygons via threads
                int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
                RGX_TileDescription tile = new RGX_TileDescription();
                ThreadSplitter mainThread = new ThreadSplitter();
                List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
                for (int i = 0; i < tileCount; i++)
                {
                    ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                    if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                    {
                        int objectCount = tile.ObjectCount;
                        long offset = tile.Offset;
                        if (drawManager.Cancelled)
                            break;
                        // objectCount and offset are copied into locals inside the loop so that
                        // each delegate captures its own tile's values. Capturing the shared tile
                        // struct would let every job see the last tile read. Each job makes and
                        // disposes its own buffer because the jobs run concurrently.
                        partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawSegmentedPolygons(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmTileBuffer, safeGeoDistance, drawBrushes, (halfPartCount > 1) ? -1 : 0, sortedIndices); }, null));
                    }
                }
                // While the jobs run, the draw manager can hand work back to the calling thread
                // through the splitter. The delegate is cleared afterwards so later calls do not
                // marshal to a splitter that is gone.
                drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
                mainThread.SplitJob(partialJobs.ToArray());
                drawManager.MarshalDelegate = null;
            }
            else
            {
                // simply read complete tile
                DrawSegmentedPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, drawBrushes, (halfPartCount > 1) ? -1 : 0, sortedIndices);
            }
            // draw brushes for each half pen part
            if (halfPartCount <= 1)
            {
                return;
            }
            // Each half part is a separate full pass over the data. Every object is read once more
            // per pass, after the brush pass, so later pen parts paint over earlier ones.
            for (int hp = 0; hp < halfPartCount; hp++)
            {
                if (_layer.UseTiles_Impl)
                {
                    if (drawManager.Cancelled)
                        return;
                    // read tiles individually and draw polygons via threads
                    int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
                    RGX_TileDescription tile = new RGX_TileDescription();
                    ThreadSplitter mainThread = new ThreadSplitter();
                    List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
                    for (int i = 0; i < tileCount; i++)
                    {
                        if (drawManager.Cancelled)
                            break;
                        ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                        if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                        {
                            int objectCount = tile.ObjectCount;
                            long offset = tile.Offset;
                            // hp is the loop variable of a for statement, so every delegate shares
                            // one variable. SplitJob completes before hp changes, and that keeps
                            // each job's value correct.
                            partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawSegmentedPolygons(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmTileBuffer, safeGeoDistance, false, hp, sortedIndices); }, null));
                        }
                    }
                    drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
                    mainThread.SplitJob(partialJobs.ToArray());
                    drawManager.MarshalDelegate = null;
                }
                else
                {
                    // simply read complete tile
                    if (drawManager.Cancelled)
                        return;
                    DrawSegmentedPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, false, hp, sortedIndices);
                }
            }
        }
        
        /// <summary>
        /// draw all selected objects of this renderer in the given bbox onto the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="segmentBlockOffset">felt for needed segsments</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="ulv">indices are filtered with thsi indexlist</param>
        /// <param name="toggle">indices are selected on toggle if true, else on selection</param>
        private unsafe void DrawSegmentedPolygonSelection(int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            RGX_SegmentReference sr = new RGX_SegmentReference();
            Layer baseLayer = _layer.BaseLayer;
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (toggle)
                {
                    if (!ulv.SelectionChanged_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                int penIndex = GetPenIndex(objectIndex);
                drawManager.ClearObject(dmBuffer);
                if (drawManager.Cancelled)
                    return;
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    // The second argument is true only for layers that are not segmented.
                    drawManager.MarkObject(penIndex, !_layer.Segmented, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int k = 0; k < ph.ChildCount; k++)
                    {
                        ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &sr, sizeof(RGX_SegmentReference), _layer.Key);
                        ((Project)_layer.Project).AddGeoSegment(drawManager, segmentBlockOffset, (uint)(sizeof(RGX_BlockHeader) + sr.Offset), sr.Length, (sr.Forward != 0), false, baseLayer.Key, dmBuffer);
                        geodataOffset += sizeof(RGX_SegmentReference);
                    }
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.MarkObject(penIndex, !_layer.Segmented, dmBuffer);
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// draw all selected polygons of this segmented polygon layer
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="segmentBlockOffset">block with segment data</param>
        /// <param name="bbox">boundingbox of geo projected datawindow</param>
        /// <param name="drawManager">draw routines</param>
        /// <param name="dmBuffer">buffering what is drawn</param>
        /// <param name="safeGeoDistance">minimal necessary distance</param>
        /// <param name="ulv">user query on data</param>
        /// <param name="toggle">toggle selection?</param>
        private unsafe void DrawSegmentedPolygonSelection(long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawSegmentedPolygonSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawSegmentedPolygonSelection(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmTileBuffer, safeGeoDistance, ulv, toggle); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }

        /// <summary>
        /// draw all objects of this renderer in the given bbox on the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="segmentBlockOffset">felt for needed segsments</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="mapping">mapping from indices to objectCount for polypointrenderer</param>
        /// <param name="visible">visible must be this value to draw</param>
        private unsafe void DrawSegmentedPolygonIndices(int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            RGX_SegmentReference sr = new RGX_SegmentReference();
            Layer baseLayer = _layer.BaseLayer;
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (visible != IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int penIndex = GetPenIndex(objectIndex);
                int newIndex;
                // The mapping list is shared by all tile jobs. The count is read and the entry
                // appended under one lock, so each drawn object gets a unique id equal to its
                // position in mapping. Ids then follow drawing order, not object order.
                ThreadSync.Enter(mapping);
                try
                {
                    newIndex = mapping.Count;
                    mapping.Add(objectIndex);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }
                drawManager.ClearObject(dmBuffer);
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    drawManager.DrawObjectID(penIndex, newIndex, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int k = 0; k < ph.ChildCount; k++)
                    {
                        ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &sr, sizeof(RGX_SegmentReference), _layer.Key);
                        ((Project)_layer.Project).AddGeoSegment(drawManager, segmentBlockOffset, (uint)(sizeof(RGX_BlockHeader) + sr.Offset), sr.Length, (sr.Forward != 0), false, baseLayer.Key, dmBuffer);
                        geodataOffset += sizeof(RGX_SegmentReference);
                    }
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.DrawObjectID(penIndex, newIndex, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw polygons with indices with segmentation
        /// special method for DataPolyPointRenderer, that addresses its lines by index instead of color
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="segmentBlockOffset">block with segment data</param>
        /// <param name="bbox">boundingbox of geo projected datawindow</param>
        /// <param name="drawManager">draw routines</param>
        /// <param name="dmBuffer">buffering what is drawn</param>
        /// <param name="safeGeoDistance">minimal necessary distance</param>
        /// <param name="mapping">mapping from drawn to object numbering</param>
        /// <param name="visible">visible layers have to be drawn, invisible otherwise</param>
        private unsafe void DrawSegmentedPolygonIndices(long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawSegmentedPolygonIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawSegmentedPolygonIndices(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmTileBuffer, safeGeoDistance, mapping, visible); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }

        /// <summary>
        /// checks whether all regions are inside of this polygon renderers area with segmentation
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="segmentBlockOffset">felt for needed segsments</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        private unsafe void ForEachSegmentedPolygon(int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            RGX_SegmentReference sr = new RGX_SegmentReference();
            Layer baseLayer = _layer.BaseLayer;
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                // Region tests demand that the object's box lies inside bbox; merely overlapping
                // it is not enough. An object only partly inside the search box is never reported.
                if (!bbox.Contains(objectBbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (!testInvisibleObjects && !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                // A tiny object counts as inside if its bounding box centre lies in the region,
                // without testing its outline.
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    if (drawManager.GeoPointInsideRegion(objectBbox.Center))
                    {
                        action(objectIndex);

                    }
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                bool stillInside = true;
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    // Once one part is found outside, the rest of the parts are skipped by size
                    // only. The loop still walks them so geodataOffset ends correctly, although
                    // nextOffset is used afterwards anyway.
                    if (!stillInside || partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        // A tiny part is judged by its centre alone.
                        if (stillInside)
                            stillInside &= drawManager.GeoPointInsideRegion(partBbox.Center);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int k = 0; k < ph.ChildCount; k++)
                    {
                        ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &sr, sizeof(RGX_SegmentReference), _layer.Key);
                        // Every segment of the part must lie in the region. The &= keeps a single
                        // failure sticky.
                        if (stillInside)
                            stillInside &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, segmentBlockOffset, (uint)(sizeof(RGX_BlockHeader) + sr.Offset), sr.Length, false, baseLayer.Key, dmBuffer);
                        geodataOffset += sizeof(RGX_SegmentReference);
                    }
                }
                if (stillInside)
                {
                    action(objectIndex);
                    
                }
                geodataOffset = nextOffset;
            }
        }


        /// <summary>
        /// checks whether all regions are inside of this polygon renderers area with segmentation
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">geoindex block adress</param>
        /// <param name="segmentBlockOffset">felt for needed segsments</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        private unsafe void ForEachSegmentedPolygon(long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                ForEachSegmentedPolygon(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                return;
            }
            // read tiles individually
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            // The tiles are processed one after another on the calling thread, unlike the drawing
            // methods, so the action is never called concurrently here.
            for (int i = 0; i < tileCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    ForEachSegmentedPolygon(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                }
            }
        }

        /// <summary>
        /// draw (non segmented) polygons
        /// </summary>
        /// <param name="objectCount">number of objects to be read</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="drawBrushes">draw the brush areas (where half part = -1)</param>
        /// <param name="halfPartIndex">draw the pens for this half part if >= 0</param>
        /// <param name="sortedIndices">if not null, only 'objectCount' objects contained in here are printable</param>
        private unsafe void DrawPolygons(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool drawBrushes, int halfPartIndex, int[] sortedIndices)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox) || !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if ((sortedIndices != null) && (Array.BinarySearch(sortedIndices, objectIndex) < 0))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int brushIndex = drawBrushes ? GetBrushIndex(objectIndex) : -1;
                int penIndex = (halfPartIndex < 0) ? -1 : GetPenIndex(objectIndex);
                drawManager.ClearObject(dmBuffer);
                if (drawManager.Cancelled)
                    return;
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    drawManager.DrawObject(penIndex, halfPartIndex, brushIndex, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    if (drawManager.Cancelled)
                        return;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    // The offset skips the inline points, ChildCount * 8 bytes, to reach the next
                    // part header.
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.DrawObject(penIndex, halfPartIndex, brushIndex, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw all polygon layers with histogram information
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="bbox">bounding box for this layer in layout mm mm</param>
        /// <param name="drawManager">calculation of transform</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="drawBrushes">brushes should be drawn</param>
        /// <param name="halfPartCount">number of half parts of this drawn</param>
        /// <param name="sortedIndices">if not null, only objects with unsorted indices contained in this array can be printed</param>
        protected unsafe void DrawPolygons(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool drawBrushes, int halfPartCount, int[] sortedIndices)
        {
            drawManager.LayerType = LayerType.Polygon;
            if (!drawBrushes && halfPartCount == 0)
            {
                return;
            }
            if (!_layer.UseTiles_Impl)
            {
                DrawPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, drawBrushes, (halfPartCount > 1) ? -1 : 0, sortedIndices);
            }
            else
            {
                // read tiles individually and draw polygons via threads
                int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
                RGX_TileDescription tile = new RGX_TileDescription();
                ThreadSplitter mainThread = new ThreadSplitter();
                List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
                for (int i = 0; i < tileCount; i++)
                {
                    if (drawManager.Cancelled)
                        break;
                    ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                    if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                    {
                        int objectCount = tile.ObjectCount;
                        long offset = tile.Offset;
                        partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawPolygons(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmTileBuffer, safeGeoDistance, drawBrushes, (halfPartCount > 1) ? -1 : 0, sortedIndices); }, null));
                    }
                }
                drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
                mainThread.SplitJob(partialJobs.ToArray());
                drawManager.MarshalDelegate = null;
            }
            // draw brushes for each half pen part
            if (halfPartCount <= 1)
            {
                return;
            }
            for (int hp = 0; hp < halfPartCount; hp++)
            {
                if (drawManager.Cancelled)
                    return;
                if (!_layer.UseTiles_Impl)
                {
                    DrawPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, false, hp, sortedIndices);
                }
                else
                {
                    // read tiles individually and draw polygons via threads
                    int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
                    RGX_TileDescription tile = new RGX_TileDescription();
                    ThreadSplitter mainThread = new ThreadSplitter();
                    List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
                    for (int i = 0; i < tileCount; i++)
                    {
                        if (drawManager.Cancelled)
                            break;
                        ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                        if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                        {
                            int objectCount = tile.ObjectCount;
                            long offset = tile.Offset;
                            partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawPolygons(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmTileBuffer, safeGeoDistance, false, hp, sortedIndices); }, null));
                        }
                    }
                    drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
                    mainThread.SplitJob(partialJobs.ToArray());
                    drawManager.MarshalDelegate = null;
                }
            }
        }
        
        /// <summary>
        /// draw all selected objects of this renderer in the given bbox on the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="ulv">indices are filtered with thsi indexlist</param>
        /// <param name="toggle">indices are selected on toggle if true, else on selection</param>
        private unsafe void DrawPolygonSelection(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (toggle)
                {
                    // In toggle mode only objects whose selection state changed are marked.
                    // Otherwise every selected object is marked.
                    if (!ulv.SelectionChanged_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                int penIndex = GetPenIndex(objectIndex);
                drawManager.ClearObject(dmBuffer);
                if (drawManager.Cancelled)
                    return;
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    drawManager.MarkObject(penIndex, !_layer.Segmented, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.MarkObject(penIndex, !_layer.Segmented, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw all selected polygons contained in this polygon layer
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="bbox">here data has to be inside</param>
        /// <param name="drawManager">drawing data</param>
        /// <param name="dmBuffer">buffering of data</param>
        ///  <param name="safeGeoDistance">minimal necessary distance</param>
        ///  <param name="ulv">user query on data</param>
        ///  <param name="toggle">toggle selection?</param>
        public unsafe void DrawPolygonSelection(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawPolygonSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawPolygonSelection(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader),  bbox, drawManager, dmTileBuffer, safeGeoDistance, ulv, toggle); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }

        /// <summary>
        /// draw all objects of this renderer in the given bbox on the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="mapping">mapping from indices to objectCount for polypointrenderer</param>
        /// <param name="visible">visible must be this value to draw</param>
        private unsafe void DrawPolygonIndices(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            IProjection layerProjection = drawManager.Projection;
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (visible != IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int penIndex = GetPenIndex(objectIndex);
                int newIndex;
                ThreadSync.Enter(mapping);
                try
                {
                    newIndex = mapping.Count;
                    mapping.Add(objectIndex);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }
                drawManager.ClearObject(dmBuffer);
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    drawManager.AddGeoBBox(objectBbox, dmBuffer);
                    drawManager.DrawObjectID(penIndex, newIndex, dmBuffer);
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox) || !layerProjection.IsContinuous(partBbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        drawManager.AddGeoBBox(partBbox, dmBuffer);
                        drawManager.EndPart(dmBuffer);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.DrawObjectID(penIndex, newIndex, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw polygons with indices
        /// special method for DataPolyPointRenderer, that addresses its lines by index instead of color
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="bbox">boundingbox of geo projected datawindow</param>
        /// <param name="drawManager">draw routines</param>
        /// <param name="dmBuffer">buffering what is drawn</param>
        /// <param name="safeGeoDistance">minimal necessary distance</param>
        /// <param name="mapping">mapping from drawn to object numbering</param>
        /// <param name="visible">visible layers have to be drawn, invisible otherwise</param>
        public unsafe void DrawPolygonIndices(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawPolygonIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawPolygonIndices(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmTileBuffer, safeGeoDistance, mapping, visible); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }
        
        /// <summary>
        /// checks whether all regions are inside of this polygon renderers area
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        private unsafe void ForEachPolygon(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!bbox.Contains(objectBbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (!testInvisibleObjects && !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (objectBbox.Width < safeGeoDistance && objectBbox.Height < safeGeoDistance)
                {
                    if (drawManager.GeoPointInsideRegion(objectBbox.Center))
                    {
                        action(objectIndex);

                    }
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                bool stillInside = true;
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!stillInside || partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                    {
                        if (stillInside)
                            stillInside &= drawManager.GeoPointInsideRegion(partBbox.Center);
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    if (stillInside)
                        stillInside &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                }
                if (stillInside)
                {
                    action(objectIndex);
                    
                }
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// checks whether all regions are inside of this polygon renderers area
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        public unsafe void ForEachPolygon(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            drawManager.LayerType = LayerType.Polygon;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                ForEachPolygon(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            for (int i = 0; i < tileCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    ForEachPolygon(tile.ObjectCount, geodataBlockOffset, tile.Offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                }
            }
        }
        
        /// <summary>
        /// draw lines of a line or centroid layer with no segmentation.
        /// updates to line pens are neglected!!!!
        /// </summary>
        /// <param name="objectCount">number of objects to be drawn</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="halfPartIndex">draw the pens for this half part if >= 0</param>
        /// <param name="sortedIndices">if not null, only 'objectCount' objects contained in here are printable</param>
        private unsafe void DrawLines(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int halfPartIndex, int[] sortedIndices)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            // Consecutive objects with the same pen are gathered in one buffer and drawn together.
            // previousPenIndex starts at -1, so the first flush draws an empty buffer with no pen.
            int previousPenIndex = -1;
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox) || !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if(sortedIndices!=null && Array.BinarySearch(sortedIndices, objectIndex)<0)
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int penIndex = GetPenIndex(objectIndex);
                // only draw half pens
                if (!drawManager.HalfPenPartInUse(penIndex, halfPartIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                // The buffer is flushed when the pen changes or it holds more than 1000 points.
                // This caps the size of a single draw call while still batching runs of equal
                // pens.
                if (penIndex != previousPenIndex || dmBuffer.CurrentObjectPointCount > 1000)
                {
                    drawManager.DrawObject(previousPenIndex, halfPartIndex, -1, dmBuffer);
                    drawManager.ClearObject(dmBuffer);
                    if (drawManager.Cancelled)
                        break;
                    previousPenIndex = penIndex;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    if (drawManager.Cancelled)
                        return;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    // Parts smaller than safeGeoDistance are added with the last flag true. Larger
                    // parts are added with it false.
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, true, _layer.Key, dmBuffer);
                    else
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                geodataOffset = nextOffset;
            }
            // The final flush draws whatever the last run of equal pens gathered.
            drawManager.DrawObject(previousPenIndex, halfPartIndex, -1, dmBuffer);
        }

        /// <summary>
        /// take DrawLines and draw all data within bbox in all half parts
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="bbox">here everything has to be inside</param>
        /// <param name="drawManager">drawing describtion</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="halfPartCount">how many half parts carry valid data</param>
        /// <param name="sortedIndices">if not null, only objects with unsorted indices contained in this array can be printed</param>
        public unsafe void DrawLines(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int halfPartCount, int[] sortedIndices)
        {
            drawManager.LayerType = LayerType.Line;
            
            // Lines have no brushes, so zero pen parts means there is nothing to draw.
            if (halfPartCount == 0)
            {
                return;
            }
            
            // draw each half pen
            for (int hp = 0; hp < halfPartCount; hp++)
            {

                if (drawManager.Cancelled)
                    return;
                if (!_layer.UseTiles_Impl)
                {
                    DrawLines(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, hp, sortedIndices);
                }
                else
                {
                    // read tiles individually and draw polygons via threads
                    int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
                    RGX_TileDescription tile = new RGX_TileDescription();
                    ThreadSplitter mainThread = new ThreadSplitter();
                    List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
                    for (int i = 0; i < tileCount; i++)
                    {
                        if (drawManager.Cancelled)
                            break;
                        ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                        if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                        {
                            int objectCount = tile.ObjectCount;
                            long offset = tile.Offset;
                            partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawLines(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmTileBuffer, safeGeoDistance, hp, sortedIndices); }, null));
                        }
                    }
                    
                    drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
                    mainThread.SplitJob(partialJobs.ToArray());
                    drawManager.MarshalDelegate = null;
                }
            }
        }

        /// <summary>
        /// draw all selected lines of this renderer in the given bbox on the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="ulv">indices are filtered with this indexlist</param>
        /// <param name="toggle">indices are selected on toggle if true, else on selection</param>
        private unsafe void DrawLineSelection(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (toggle)
                {
                    if (!ulv.SelectionChanged_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                int penIndex = GetPenIndex(objectIndex);
                if (penIndex < 0)
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                drawManager.ClearObject(dmBuffer);
                if (drawManager.Cancelled)
                    return;
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, true, _layer.Key, dmBuffer);
                    else
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.MarkObject(penIndex, !_layer.Segmented, dmBuffer);
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw all selected lines contained in this line layer
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="bbox">here data has to be inside</param>
        /// <param name="drawManager">drawing data</param>
        /// <param name="dmBuffer">buffering of data</param>
        /// <param name="safeGeoDistance">minimal necessary distance</param>
        /// <param name="ulv">user query on data</param>
        /// <param name="toggle">toggle selection?</param>
        public unsafe void DrawLineSelection(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            drawManager.LayerType = LayerType.Line;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawLineSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawLineSelection(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader),  bbox, drawManager, dmTileBuffer, safeGeoDistance, ulv, toggle); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }
        
        /// <summary>
        /// draw all lines of this polyline layer with indices
        /// special method for DataPolyPointRenderer, that addresses its lines by index instead of color
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="mapping">mapping from indices to objectCount for polypointrenderer</param>
        /// <param name="visible">visible must be this value to draw</param>
        private unsafe void DrawLineIndices(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (visible != IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int penIndex = GetPenIndex(objectIndex);
                int newIndex;
                ThreadSync.Enter(mapping);
                try
                {
                    newIndex = mapping.Count;
                    mapping.Add(objectIndex);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }
                drawManager.ClearObject(dmBuffer);
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    if (!partBbox.Overlaps(bbox))
                    {
                        geodataOffset += ph.ObjectSize;
                        continue;
                    }
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, true, _layer.Key, dmBuffer);
                    else
                        ((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, false, _layer.Key, dmBuffer);
                    geodataOffset += sizeof(System.Drawing.Point) * ph.ChildCount;
                    drawManager.EndPart(dmBuffer);
                }
                drawManager.DrawObjectID(penIndex, newIndex, dmBuffer);
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// draw lines with indices
        /// special method for DataPolyPointRenderer, that addresses its lines by index instead of color
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindexdata</param>
        /// <param name="bbox">boundingbox of geo projected datawindow</param>
        /// <param name="drawManager">draw routines</param>
        /// <param name="dmBuffer">buffering what is drawn</param>
        /// <param name="safeGeoDistance">minimal necessary distance</param>
        /// <param name="mapping">mapping from drawn to object numbering</param>
        /// <param name="visible">visible layers have to be drawn, invisible otherwise</param>
        public unsafe void DrawLineIndices(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            drawManager.LayerType = LayerType.Line;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                DrawLineIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { using (DrawManagerBuffer dmTileBuffer = drawManager.CreateBuffer()) DrawLineIndices(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmTileBuffer, safeGeoDistance, mapping, visible); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }
        
        /// <summary>
        /// checks whether all lines of this renderer in the given bbox are inside the region of the draw manager
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        private unsafe void ForEachLine(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                // Lines use an overlap test here, while polygons demand full containment of the
                // box. A line partly outside bbox is still tested segment by segment against the
                // region.
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (!testInvisibleObjects && !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                bool stillInside = true;
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &ph, sizeof(RGX_ObjectPartHeader), _layer.Key);
                    BoundingBox partBbox = ph.BoundingBox.ToBoundingBox();
                    // The header offset is advanced before the test, so the inside test reads the
                    // point list that follows.
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    if (stillInside)
                    {
                        if (partBbox.Width < safeGeoDistance && partBbox.Height < safeGeoDistance)
                            stillInside &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, true, _layer.Key, dmBuffer);
                        else
                            stillInside &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, geodataBlockAddress, geodataOffset, ph.ChildCount, false, _layer.Key, dmBuffer);
                    }
                    // The offset advances past the point list even after a line is known to be
                    // outside, keeping the stream aligned.
                    geodataOffset += sizeof(Point) * ph.ChildCount;
                }
                if (stillInside)
                {
                    action(objectIndex);
                    
                }
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// checks whether all lines are inside of this line renderers area
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">geoindex block adress</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="dmBuffer">buffer to be used</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        public unsafe void ForEachLine(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            drawManager.LayerType = LayerType.Line;
            InitPens(drawManager);
            if (!_layer.UseTiles_Impl)
            {
                ForEachLine(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            for (int i = 0; i < tileCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    ForEachLine(tile.ObjectCount, geodataBlockOffset, tile.Offset + sizeof(RGX_BlockHeader), bbox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                }
            }
        }

        /// <summary>
        /// draw all centroid symbols of this layer, that are inside bbox
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress containing object data</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">only centroids that have to be inside here are drawn</param>
        /// <param name="drawManager">settings for how to draw</param>
        /// <param name="symbolsInitialized">symbol infos of drawManager are initiated if set to true</param>
        /// <param name="sortedIndices">if not null, only 'objectCount' objects contained in here are printable</param>
        public unsafe void DrawPoints(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox, DrawManager drawManager, ref bool symbolsInitialized, int[] sortedIndices)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            System.Drawing.Point pt = new System.Drawing.Point();
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox) || !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if(sortedIndices!=null && Array.BinarySearch(sortedIndices, objectIndex)<0)
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int symbolIndex = GetSymbolIndex(objectIndex);
                // Symbols are set up lazily, only once a visible, printable object is found, so a
                // view with no such objects never builds them. The flag is checked again under the
                // lock so that only one tile job runs InitSymbols.
                if (!symbolsInitialized)
                {
                    ThreadSync.Enter(this);
                    try
                    {
                        if (!symbolsInitialized)
                        {
                            InitSymbols(drawManager);
                            symbolsInitialized = true;
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit(this);
                    }
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &pt, 8, _layer.Key);
                    geodataOffset += 8;
                    drawManager.DrawSymbol(pt, symbolIndex);
                }
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// take DrawPoints and draw all data within bbox
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="bbox">here everything has to be inside</param>
        /// <param name="drawManager">drawing describtion</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="symbolsAlreadyInitialized">shoud the drawManagers symbol info be reinitialised?</param>
        /// <param name="sortedIndices">if not null, only objects with unsorted indices contained in this array can be printed</param>
        public unsafe void DrawPoints(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, int safeGeoDistance, bool symbolsAlreadyInitialized, int[] sortedIndices)
        {
            // The caller's flag is copied into a local that the tile delegates can capture. A ref
            // parameter cannot be used inside an anonymous method.
            bool symbolsInitialized = symbolsAlreadyInitialized;
            drawManager.LayerType = LayerType.Point;
            
            if (!_layer.UseTiles_Impl)
            {
                DrawPoints(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsInitialized, sortedIndices);
                return;
            }
            // read tiles individually and draw points via threads
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            // For tiled data the symbols are built before the jobs start. The jobs capture
            // symbolsInitialized by reference through the closure and find it already true.
            if (!symbolsInitialized)
            {
                ThreadSync.Enter(this);
                try
                {
                    if (!symbolsInitialized)
                    {
                        InitSymbols(drawManager);
                        symbolsInitialized = true;
                    }
                }
                finally
                {
                    ThreadSync.Exit(this);
                }
            }
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { DrawPoints(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsInitialized, sortedIndices); }, null));
                }
            }
            
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }


        /// <summary>
        /// draw selected symbols of this layer, that are inside bbox
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress containing object data</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">only points that have to be inside here are drawn</param>
        /// <param name="drawManager">settings for how to draw</param>
        /// <param name="symbolsInitialized">symbol infos of drawManager are initiated if set to true</param>
        /// <param name="ulv">user query on objects of this layer</param>
        /// <param name="toggle">are the indices to be edited on toggle</param>
        private unsafe void DrawPointSelection(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox, DrawManager drawManager, ref bool symbolsInitialized, UserLayerView ulv, bool toggle)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            System.Drawing.Point pt = new System.Drawing.Point();
            for (int i = 0; i < objectCount; i++)
            {
                if (drawManager.Cancelled)
                    return;
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (toggle)
                {
                    if (!ulv.SelectionChanged_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(objectIndex))
                    {
                        geodataOffset = nextOffset;
                        continue;
                    }
                }
                int symbolIndex = GetSymbolIndex(objectIndex);
                if (!symbolsInitialized)
                {
                    ThreadSync.Enter(this);
                    try
                    {
                        if (!symbolsInitialized)
                        {
                            InitSymbols(drawManager);
                            symbolsInitialized = true;
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit(this);
                    }
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &pt, 8, _layer.Key);
                    geodataOffset += 8;
                    drawManager.MarkSymbol(pt, symbolIndex);
                }
                geodataOffset = nextOffset;
            }
        }
        
        /// <summary>
        /// draw selected symbols of this layer, that are inside bbox
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="bbox">here everything has to be inside</param>
        /// <param name="drawManager">drawing describtion</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="ulv">user query instance</param>
        /// <param name="toggle">are the indices to be handled on toggle?</param>
        private unsafe void DrawPointSelection(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox, 
            DrawManager drawManager, int safeGeoDistance, UserLayerView ulv, bool toggle)
        {
            // Selection drawing always starts with uninitialized symbols. The first selected
            // object builds them under the lock.
            bool symbolsInitialized = false;
            drawManager.LayerType = LayerType.Point;
            if (!_layer.UseTiles_Impl)
            {
                DrawPointSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsInitialized, ulv, toggle);
                return;
            }
            // read tiles individually and draw points via threads
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { DrawPointSelection(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsInitialized, ulv, toggle); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }

        /// <summary>
        /// draw all points of this renderer in the given bbox on the draw manager with indices
        /// </summary>
        /// <param name="objectCount">number of objects to be drawen</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="symbolsInitialized">symbol infos of drawManager are initiated if set to true</param>
        /// <param name="mapping">mapping from indices to objectCount for polypointrenderer</param>
        /// <param name="visible">visible must be this value to draw</param>
        private unsafe void DrawPointIndices(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, ref bool symbolsInitialized, List<int> mapping, bool visible)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            System.Drawing.Point pt = new System.Drawing.Point();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (visible != IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                int symbolIndex = GetSymbolIndex(objectIndex);
                int newIndex;
                ThreadSync.Enter(mapping);
                try
                {
                    newIndex = mapping.Count;
                    mapping.Add(objectIndex);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }
                if (!symbolsInitialized)
                {
                    ThreadSync.Enter(this);
                    try
                    {
                        if (!symbolsInitialized)
                        {
                            InitSymbols(drawManager);
                            symbolsInitialized = true;
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit(this);
                    }
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &pt, 8, _layer.Key);
                    geodataOffset += 8;
                    drawManager.DrawSymbolID(pt, symbolIndex, newIndex);
                }
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// take DrawPointIndices and draw all data within bbox
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">block with geoindex data (ignored if layer alone contains the data)</param>
        /// <param name="bbox">here everything has to be inside</param>
        /// <param name="drawManager">drawing describtion</param>
        /// <param name="safeGeoDistance">limit for enlarging odd objects</param>
        /// <param name="mapping">mapping from drawn to object numbering</param>
        /// <param name="visible">visible points should be drawn if true, invisible otherwise</param>
        private unsafe void DrawPointIndices(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, int safeGeoDistance, List<int> mapping, bool visible)
        {
            // The local flag is shared with the tile delegates by capture, so only the first job
            // that finds an object builds the symbols.
            bool symbolsAlreadyInitialized = false;
            drawManager.LayerType = LayerType.Point;
            if (!_layer.UseTiles_Impl)
            {
                DrawPointIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsAlreadyInitialized, mapping, visible);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            ThreadSplitter mainThread = new ThreadSplitter();
            List<ThreadSplitter.PartialJob> partialJobs = new List<ThreadSplitter.PartialJob>();
            for (int i = 0; i < tileCount; i++)
            {
                if (drawManager.Cancelled)
                    break;
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    int objectCount = tile.ObjectCount;
                    long offset = tile.Offset;
                    partialJobs.Add(new ThreadSplitter.PartialJob(delegate(object state) { DrawPointIndices(objectCount, geodataBlockOffset, offset + sizeof(RGX_BlockHeader), bbox, drawManager, ref symbolsAlreadyInitialized, mapping, visible); }, null));
                }
            }
            drawManager.MarshalDelegate = mainThread.MarshalToMainThreadAndBlock;
            mainThread.SplitJob(partialJobs.ToArray());
            drawManager.MarshalDelegate = null;
        }

        /// <summary>
        /// checks whether all points are inside of this point renderers area
        /// </summary>
        /// <param name="objectCount">number of objects in this tile</param>
        /// <param name="geodataBlockAddress">block with geodata</param>
        /// <param name="geodataOffset">offset of this tile within geodata</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">should invisible objects be counted in</param>
        private unsafe void ForEachPoint(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, GraphicObjectAction action, bool testInvisibleObjects)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            Point pt = new Point();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                BoundingBox objectBbox = h.BoundingBox.ToBoundingBox();
                int objectIndex = h.ObjectIndex;
                if (!objectBbox.Overlaps(bbox))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (!testInvisibleObjects && !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                geodataOffset += sizeof(RGX_GeoObjectHeader);
                bool stillInside = true;
                for (int j = 0; j < h.ChildCount; j++)
                {
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &pt, 8, _layer.Key);
                    geodataOffset += 8;
                    // Every point of a multi-point object must be in the region. Points are still
                    // read after a miss so the offset stays in step.
                    if (stillInside)
                        stillInside &= drawManager.GeoPointInsideRegion(pt);
                }
                if (stillInside)
                {
                    action(objectIndex);
                    
                }
                geodataOffset = nextOffset;
            }
        }

        /// <summary>
        /// check wether all centroids lie inside
        /// </summary>
        /// <param name="objectCount">number of objects to be read</param>
        /// <param name="geodataBlockAddress">tile adress</param>
        /// <param name="geodataOffset">return to this point for next tile</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">should invisible objects be counted in</param>
        private unsafe void ForEachCentroid(int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox,
            DrawManager drawManager, GraphicObjectAction action, bool testInvisibleObjects)
        {
            RGX_GeoObjectHeader h = new RGX_GeoObjectHeader();
            for (int i = 0; i < objectCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                long nextOffset = geodataOffset + h.ObjectSize;
                while (h.ObjectIndex < 0)
                {
                    geodataOffset = nextOffset;
                    ((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &h, sizeof(RGX_GeoObjectHeader), _layer.Key);
                    nextOffset = geodataOffset + h.ObjectSize;
                }
                // Region tests for all layer types go through the object's centroid from the
                // header alone. Shapes are not read, so an object counts as inside exactly when
                // its centroid does.
                Point geoPoint = h.Centroid;
                int objectIndex = h.ObjectIndex;
                // bbox.Contains on the centroid is a cheap pre-test before the region test.
                if (!bbox.Contains(geoPoint))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (!testInvisibleObjects && !IsObjectVisible(objectIndex))
                {
                    geodataOffset = nextOffset;
                    continue;
                }
                if (drawManager.GeoPointInsideRegion(geoPoint))
                {
                    action(objectIndex);

                }
                geodataOffset = nextOffset;
            }
        }


        /// <summary>
        /// checks whether all regions are inside of this {centroid,point} renderers area
        /// </summary>
        /// <param name="geodataBlockOffset">block with geodata</param>
        /// <param name="geoindexBlockOffset">geoindex block adress</param>
        /// <param name="bbox">here objects have to be inside</param>
        /// <param name="drawManager">drawing info</param>
        /// <param name="action">called for each object that really lies inside</param>
        /// <param name="testInvisibleObjects">should invisible objects be counted in</param>
        private unsafe void ForEachPoint(long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox,
            DrawManager drawManager, GraphicObjectAction action, bool testInvisibleObjects)
        {
            drawManager.LayerType = LayerType.Point;
            if (!_layer.UseTiles_Impl)
            {
                ForEachPoint(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, drawManager, action, testInvisibleObjects);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            for (int i = 0; i < tileCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                {
                    ForEachPoint(tile.ObjectCount, geodataBlockOffset, tile.Offset + sizeof(RGX_BlockHeader), bbox, drawManager, action, testInvisibleObjects);
                }
            }
        }
        #endregion

        #region rendering
        /// <summary>
        /// overloadable operations prior to a Draw operation
        /// </summary>
        protected virtual void BeginDraw()
        {
        }

        /// <summary>
        /// draw geometry of this renderer on the draw manager, if data is contained in geoBox
        /// </summary>
        /// <param name="geoBox">bounding box of geo object points (with all margins)</param>
        /// <param name="drawManager">data manager to be drawn</param>
        /// <param name="dmBuffer">manages infos to be stored</param>
        /// <param name="safeGeoDistance">distance at any granularity level</param>
        /// <param name="sortedIndices">if not null, only 'objectCount' objects contained in here are printable</param>
        public virtual void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
        {
            BeginDraw();
            // Polygon layers set up brushes and pens, line layers pens only, and point layers
            // build their symbols lazily while drawing.
            switch (_layer.Type)
            {
                case LayerType.Polygon:
                    bool drawBrushes = InitBrushes(drawManager);
                    int halfPartCount = InitPens(drawManager);
                    // Segmented polygons fetch their outlines from the base layer's segment block.
                    // Non-segmented polygons hold their points inline.
                    if (_layer.Segmented)
                        DrawSegmentedPolygons(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, drawBrushes, halfPartCount, sortedIndices);
                    else
                        DrawPolygons(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, drawBrushes, halfPartCount, sortedIndices);
                    break;
                case LayerType.Line:
                    halfPartCount = InitPens(drawManager);
                    DrawLines(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, halfPartCount, sortedIndices);
                    break;
                case LayerType.Point:
                    DrawPoints(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, safeGeoDistance, false, sortedIndices);
                    break;
            }
        }

        /// <summary>
        /// draw selection on the draw manager, if data is contained in geoBox
        /// </summary>
        /// <param name="geoBox">bounding box of geo object points (with all margins)</param>
        /// <param name="drawManager">data manager to be drawn</param>
        /// <param name="dmBuffer">manages infos to be stored</param>
        /// <param name="safeGeoDistance">distance at any granularity level</param>
        /// <param name="toggle">selection is updated on toggle if true, on union false</param>
        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            // The layer's current user view supplies the selection.
            DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
        }

        /// <summary>
        /// draw selection on the draw manager, if data is contained in geoBox
        /// </summary>
        /// <param name="ulv">unique instance of user query</param>
        /// <param name="geoBox">bounding box of geo object points (with all margins)</param>
        /// <param name="drawManager">data manager to be drawn</param>
        /// <param name="dmBuffer">manages infos to be stored</param>
        /// <param name="safeGeoDistance">distance at any granularity level</param>
        /// <param name="toggle">selection is updated on toggle if true, on union false</param>
        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            switch (_layer.Type)
            {
                case LayerType.Polygon:
                    if (_layer.Segmented)
                        DrawSegmentedPolygonSelection(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                    else
                        DrawPolygonSelection(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                    break;
                case LayerType.Line:
                    DrawLineSelection(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
                    break;
                case LayerType.Point:
                    DrawPointSelection(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, safeGeoDistance, ulv, toggle);
                    break;
            }
        }

        /// <summary>
        /// draw indices on the draw manager, if data is contained in geoBox
        /// </summary>
        /// <param name="geoBox">bounding box of geo object points (with all margins)</param>
        /// <param name="drawManager">data manager to be drawn</param>
        /// <param name="dmBuffer">manages infos to be stored</param>
        /// <param name="safeGeoDistance">distance at any granularity level</param>
        /// <param name="mapping">PolyPointRenderer specific</param>
        /// <param name="visible">PolyPointRenderer specific</param>
        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            switch (_layer.Type)
            {
                case LayerType.Polygon:
                    if (_layer.Segmented)
                        DrawSegmentedPolygonIndices(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                    else
                        DrawPolygonIndices(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                    break;
                case LayerType.Line:
                    DrawLineIndices(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                    break;
                case LayerType.Point:
                    DrawPointIndices(_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, geoBox, drawManager, safeGeoDistance, mapping, visible);
                    break;
            }
        }

        /// <summary>
        /// checks whether all regions completely are inside of this renderers area and marks such objects
        /// </summary>
        /// <param name="geoBox">bounding box of geo object points (with all margins)</param>
        /// <param name="drawManager">data manager to be drawn</param>
        /// <param name="dmBuffer">manages infos to be stored</param>
        /// <param name="safeGeoDistance">distance at any granularity level</param>
        /// <param name="action">action to be performed upon detection</param>
        /// <param name="testInvisibleObjects">invisible objects considered</param>
        public unsafe void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, 
            DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            long geodataOffset = _layer.GeodataBlockOffset;
            long geoindexOffset = _layer.GeoIndexBlockOffset;
            if (!_layer.UseTiles_Impl)
            {
                // This uses ForEachCentroid for every layer type. The segment-based ForEach
                // methods above are not called from here.
                ForEachCentroid(_layer.LogicalObjectCount_Impl, geodataOffset, sizeof(RGX_BlockHeader), geoBox, drawManager, action, testInvisibleObjects);
                return;
            }
            int tileCount = ((Project)_layer.Project).ReadInt(geoindexOffset, sizeof(RGX_BlockHeader), _layer.Key);
            RGX_TileDescription tile = new RGX_TileDescription();
            for (int i = 0; i < tileCount; i++)
            {
                ((Project)_layer.Project).ReadTo(geoindexOffset, sizeof(RGX_BlockHeader) + 4 + sizeof(RGX_TileDescription) * (long)i, &tile, sizeof(RGX_TileDescription), _layer.Key);
                if (tile.BoundingBox.ToBoundingBox().Overlaps(geoBox))
                {
                    ForEachCentroid(tile.ObjectCount, geodataOffset, tile.Offset + sizeof(RGX_BlockHeader), geoBox, drawManager, action, testInvisibleObjects);
                }
            }
        }
        #endregion

        #region internal methods
        /// <summary>
        /// retrieves the smallest layout rectangle that the 'on' flagged (or selected) objects fit into
        /// </summary>
        /// <param name="onlySelected">considers only selected objecs if true and visible ones if false</param>
        /// <param name="skinItem">transformation information</param>
        /// <param name="ulv">query instance for objects in this layer</param>
        /// <param name="keyList">explicit unvisible and nonselected key list for the querry on layout border</param>
        /// <returns>the uppermost icon with lower 15 pixel border in world coordinates</returns>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
        {
            int[] sorted;
            if (keyList == null)
                sorted = null;
            else
            {
                // The array is cloned so that sorting it does not reorder the caller's keyList.
                sorted = (int[])keyList.Clone();
                Array.Sort(sorted);
            }
            // The start value is an empty rectangle whose edges run from +inf to -inf. Any AddL or
            // ContainsL call then treats it as containing nothing. If no object qualifies, the
            // infinities survive apart from the pen or symbol offsets.
            RectF result = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            Map map = skinItem.Map as Map;
            IProjection proj = map.Projection;
            Transformation transform = map.Transformation;
            Point refPoint = map.CentralPoint;
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (onlySelected && !ulv.IsSelected_Unsorted(i))
                    continue;
                if (!onlySelected && !IsObjectVisible(i))
                    continue;
                // The list is filtered by key rather than by unsorted index. The keys are sorted
                // on a clone above because BinarySearch needs ascending order and the caller's
                // array must stay untouched.
                if (sorted != null && Array.BinarySearch(sorted, _layer.UnsortedIndexToKey_Impl(i)) < 0)
                    continue;
                BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(i);
                RectF projectedBox = proj.Project(box);
                RectF layoutBox = transform.ApplyForward(projectedBox, true);
                // This is a shortcut: if the object's projected bounding box already lies within
                // the result, its coordinates cannot enlarge it. The expensive point-by-point pass
                // is then skipped.
                if (result.ContainsL(layoutBox))
                    continue;
                IGeoObject go = _layer.GetGeoObject_Unsorted_Impl(i);
                foreach (Point[] arr in go.GetCoords())
                    foreach (Point pt in arr)
                        result = result.AddL(transform.ApplyForward(proj.Project(pt)));
            }
            RECTANGLE offset = GetMaxDrawOffset(skinItem, transform, proj, refPoint);
            // The offsets come from GetMaxDrawOffset, which holds negated extents. So the right
            // offset widens the left edge and the left offset widens the right edge. Swapping
            // these pairs would shrink the rectangle instead of growing it.
            result.Left -= offset.Right;
            result.Right -= offset.Left;
            result.Top -= offset.Bottom;
            result.Bottom -= offset.Top;
            return result;
        }

        /// <summary>
        /// retrieves the size of a symbol in layout mm
        /// </summary>
        /// <param name="unsortedIndex">unsorted index of object to be considered (only valid for point layers in 1.x customer data)</param>
        /// <param name="skinItem">transformation</param>
        /// <param name="effectiveScale">scale of map after layer specific scale factor is applied</param>
        /// <returns>relative window set up in lopuing next to symbol's hotspot</returns>
        protected RectF GetSymbolRectangle_UnsortedIndex(int unsortedIndex, IMapItem skinItem, float effectiveScale)
        {
            // Only point layers have symbol rectangles. Other layers get the empty rectangle that
            // runs from +inf to -inf.
            if (_layer.Type != LayerType.Point)
                return new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            ((Layout)((ILayoutElement)_mapLayer.Map).Layout).ReadLock();
            _layer.ReadLock();
            Point geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
            
            IMap map = skinItem.Map;
            Transformation transform = map.Transformation;
            IProjection projection = map.Projection;
            Point refPoint = map.CentralPoint;
            // where is symbol?
            PointF symbolPosition = transform.ApplyForward(projection.Project(geoPoint));
            int symIdx = GetSymbolIndex(unsortedIndex);
            // A negative symbol index means no symbol, so a zero-size rectangle at the position is
            // returned.
            if (symIdx < 0)
                return new RectF(symbolPosition.X, symbolPosition.Y, symbolPosition.X, symbolPosition.Y);
            SymbolDescription symDesc = GetSymbols((MapItem)skinItem, effectiveScale)[symIdx];
            // Symbol bounds are loaded lazily, and the loaded description is written back into
            // _symbols so the load happens once. The write uses symIdx into _symbols even though
            // symDesc came from GetSymbols.
            if (!symDesc.OriginalBoundsValid)
            {
                ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                _symbols[symIdx] = symDesc;
            }
            RECTANGLE offset = GetMaxDrawOffset_Symbol(ref symDesc, transform, projection, refPoint);
            // This also uses the crossed pairs because the offset holds negated extents. The
            // result is the symbol's layout rectangle placed around its hotspot position.
            return new RectF(symbolPosition.X - offset.Right, symbolPosition.Y - offset.Bottom, symbolPosition.X - offset.Left, symbolPosition.Y - offset.Top);
        }

        private RECTANGLE GetMaxDrawOffset_Symbol(ref SymbolDescription symbol, Transformation transf, IProjection proj, Point refPoint)
        {
            _owner.ReadLock();
            RECTANGLE result = new RECTANGLE(0, 0, 0, 0);
            float symSize = symbol.Size;
            // Map-fixed sizes scale with the map. The square root of |x scale * y scale| is the
            // geometric mean of the axis scales, which does not depend on rotation. Example:
            // scales 0.5 and 2 give a factor of 1. The result is then clamped into [MinSize,
            // MaxSize].
            if (symbol.Fixation == SizeFixationType.Geo)
            {
                // the graphic device is rotated, thus we need to take the actual transformation (in this case it is independend from rotation)
                symSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                if (symSize < symbol.MinSize)
                    symSize = symbol.MinSize;
                if (symSize > symbol.MaxSize)
                    symSize = symbol.MaxSize;
            }
            // Symbols smaller than 2 layout units add no offset, so the result stays the empty
            // rectangle (0,0,0,0).
            if (symSize >= 2)
            {
                PointF hotSpot = symbol.HotSpot;
                if (!symbol.OriginalBoundsValid)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symbol);
                }
                RectangleF originalBounds = symbol.OriginalBounds;
                int symWidth = (int)originalBounds.Width;
                int symHeight = (int)originalBounds.Height;
                // Hotspot coordinates are percentages of the symbol size. Example: 50 means the
                // centre.
                float hsX = hotSpot.X / 100.0f;
                float hsY = hotSpot.Y / 100.0f;
                // The longer side of the original bounds is scaled to symSize and the other keeps
                // the aspect ratio. int truncation can lose up to one unit per side. A symbol with
                // zero width and zero height divides by zero here.
                if (symWidth > symHeight)
                {
                    symHeight = (int)(symHeight * symSize / symWidth);
                    symWidth = (int)symSize;
                }
                else
                {
                    symWidth = (int)(symWidth * symSize / symHeight);
                    symHeight = (int)symSize;
                }
                // The paint rectangle is an offset from the hotspot. Its left edge is (hsX - 1) *
                // width, so the result is the negated extent that callers subtract from a
                // position. Example: a 40 x 20 symbol with hotspot at 50 %/50 % and symSize 10
                // becomes 10 x 5, and the rectangle starts at (-5, 2.5) with height -5.
                RectangleF paintRect = new RectangleF((hsX - 1.0f) * symWidth, (1.0f - hsY) * symHeight, symWidth, -symHeight);
                result = result.CombineL(new RECTANGLE(paintRect));
            }
            return result;
        }

        private RECTANGLE GetMaxDrawOffset_Symbols(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            _owner.ReadLock();
            float effectiveScale = Map.CalcScale(proj, transf, refPoint, skinItem, _mapLayer);
            IList<SymbolDescription> symbols = GetSymbols(skinItem as MapItem, effectiveScale);
            RECTANGLE result = new RECTANGLE(0, 0, 0, 0);
            for (int i = 0; i < symbols.Count; i++)
            {
                SymbolDescription symbol = symbols[i];
                float symSize = symbol.Size;
                if (symbol.Fixation == SizeFixationType.Geo)
                {
                    // the graphic device is rotated, thus we need to take the actual transformation (in this case it is independend from rotation)
                    symSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    if (symSize < symbol.MinSize)
                        symSize = symbol.MinSize;
                    if (symSize > symbol.MaxSize)
                        symSize = symbol.MaxSize;
                }
                if (symSize >= 2)
                {
                    PointF hotSpot = symbol.HotSpot;
                    if (!symbol.OriginalBoundsValid)
                    {
                        // The loaded bounds are stored back only when this entry is the same value
                        // as _symbols[i]. An override of GetSymbols can return other descriptions,
                        // and those must not overwrite the renderer's own list.
                        bool update = symbol == _symbols[i];
                        ((Project)_owner.Project).LoadSymbolBounds(ref symbol);
                        if (update)
                            _symbols[i] = symbol;
                    }
                    RectangleF originalBounds = symbol.OriginalBounds;
                    int symWidth = (int)originalBounds.Width;
                    int symHeight = (int)originalBounds.Height;
                    float hsX = hotSpot.X / 100.0f;
                    float hsY = hotSpot.Y/ 100.0f;
                    if (symWidth > symHeight)
                    {
                        symHeight = (int)(symHeight * symSize / symWidth);
                        symWidth = (int)symSize;
                    }
                    else
                    {
                        symWidth = (int)(symWidth * symSize / symHeight);
                        symHeight = (int)symSize;
                    }
                    RectangleF paintRect = new RectangleF((hsX-1.0f) * symWidth, (1.0f - hsY) * symHeight, symWidth, -symHeight);
                    result = result.CombineL(new RECTANGLE(paintRect));
                }
            }
            return result;
        }
        
        /// <summary>
        /// check whether symbol size has to be enlarged at this granual level, then retrieve smallest bounding box in layout mm
        /// </summary>
        /// <param name="unsortedIndex">index of object in question</param>
        /// <param name="skinItem">transformation from geo to geo, independant of Flip and Rotation</param>
        /// <param name="transf">transformation from geo to layout</param>
        /// <param name="proj">projection to use</param>
        /// <param name="refPoint">reference point (in geo space)</param>
        /// <returns>the area covered by the symbol</returns>
        protected RectF GetSymbolSize_UnsortedIndex(int unsortedIndex, MapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            int symIdx = GetSymbolIndex(unsortedIndex);
            if (symIdx < 0 || symIdx >= _symbols.Count)
            {
                // An object with no valid symbol returns an all-zero rectangle.
                return default(RectF);
            }
            float effectiveScale = Map.CalcScale(proj, transf, refPoint, skinItem, _mapLayer);
            return GetSymbolSize(symIdx, transf, skinItem, effectiveScale);
        }

        /// <summary>
        /// check whether symbol size has to be enlarged at this granual level, then retrieve smallest bounding box in layout mm
        /// </summary>
        /// <param name="symIdx">index of symbol in question</param>
        /// <param name="transf">transformation from geo to layout</param>
        /// <param name="skinItem">skin item to be used in initializing if needed</param>
        /// <param name="effectiveScale">scale of map after layer specific scale factor is applied</param>
        /// <returns>the area covered by the symbol</returns>
        protected RectF GetSymbolSize(int symIdx, Transformation transf, MapItem skinItem, float effectiveScale)
        {
            SymbolDescription symDesc = GetSymbols(skinItem, effectiveScale)[symIdx];
            float symSize = symDesc.Size;
            if (symDesc.Fixation == SizeFixationType.Geo)
            {
                // the graphic device is rotated, thus we need to take the actual transformation (in this case it is independend from rotation)
                symSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                if (symSize < symDesc.MinSize)
                    symSize = symDesc.MinSize;
                if (symSize > symDesc.MaxSize)
                    symSize = symDesc.MaxSize;
            }
            if (symSize >= 2)
            {
                PointF hotSpot = symDesc.HotSpot;
                if (!symDesc.OriginalBoundsValid)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[symIdx] = symDesc;
                }
                RectangleF originalBounds = symDesc.OriginalBounds;
                float symWidth = originalBounds.Width;
                float symHeight = originalBounds.Height;
                float hsX = hotSpot.X / 100.0f;
                float hsY = hotSpot.Y / 100.0f;
                if (symWidth > symHeight)
                {
                    symHeight = symHeight * symSize / symWidth;
                    symWidth = symSize;
                }
                else
                {
                    symWidth = symWidth * symSize / symHeight;
                    symHeight = symSize;
                }
                // This rectangle is not negated, unlike GetMaxDrawOffset_Symbol. Example: a 10 x 5
                // symbol with hotspot 50 %/50 % gives left -5, top 2.5, right 5, bottom -2.5
                // around the hotspot. RedrawOnEvent relies on this sign when it extends a box.
                return new RectF(-hsX * symWidth, hsY * symHeight, (1.0f - hsX) * symWidth, (hsY - 1.0f) * symHeight);
            }
            else
                return new RectF(-1, 1, 1, -1);

        }
        
        /// <summary>
        /// get the size of the largest pen of this renderer in layout mm
        /// </summary>
        /// <param name="transf">transformation from geo to layout</param>
        /// <returns>the area covered by the largest pen</returns>
        private RECTANGLE GetMaxDrawOffset_Pens(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            _owner.ReadLock();
            RECTANGLE result = new RECTANGLE(0, 0, 0, 0);
            float effectiveScale = Map.CalcScale(proj, transf, refPoint, skinItem, _mapLayer);
            IList<PenDescription> pens = GetPens(skinItem as MapItem, effectiveScale);
            foreach (PenDescription pen in pens)
            {
                // The pen is cloned before NormalizeSize so that normalizing does not change the
                // stored description.
                PenDescription toTestPen = pen.Clone();
                toTestPen.NormalizeSize();
                float penWidth = toTestPen.Size;
                if (toTestPen.Fixation == SizeFixationType.Geo)
                {
                    penWidth *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    if (penWidth < toTestPen.MinSize)
                        penWidth = toTestPen.MinSize;
                    if (penWidth > toTestPen.MaxSize)
                        penWidth = toTestPen.MaxSize;
                }
                // Pens narrower than 3 units are counted as 3, so thin lines still get a redraw
                // margin.
                if (penWidth < 3)
                    penWidth = 3;
                // Each pen adds a square margin of its width on every side. The int casts truncate
                // fractional widths.
                result = result.CombineL(new RECTANGLE((int)(-penWidth), (int)penWidth, (int)penWidth, (int)(-penWidth)));
            }
            return result;
        }

        /// <summary>
        /// check whether pen size has to be enlarged at this granual level, then retrieve smallest bounding box in layout mm
        /// </summary>
        /// <param name="unsortedIndex">index of object in question</param>
        /// <param name="transf">transformation from geo to layout</param>
        /// <param name="skinItem">skin item to be used in initializing if needed</param>
        /// <param name="proj">projection to use</param>
        /// <param name="refPoint">reference point (in geo space) to use in initializing if needed</param>
        /// <returns>the width covered by the pen</returns>
        internal float GetPenSize_UnsortedIndex(int unsortedIndex, MapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            int penIdx = GetPenIndex(unsortedIndex);
            // An object without a valid pen index reports width 0.
            if (penIdx < 0 || penIdx >= _pens.Count)
            {
                return 0;
            }
            float effectiveScale = Map.CalcScale(proj, transf, refPoint, skinItem, _mapLayer);
            return GetPenSize(penIdx, transf, skinItem, effectiveScale);
        }
        
        /// <summary>
        /// check whether pen size has to be enlarged at this granual level, then retrieve smallest bounding box in layout mm
        /// </summary>
        /// <param name="penIdx">index of pen in question</param>
        /// <param name="transf">transformation from geo to layout</param>
        /// <param name="skinItem">skin item to convert geo to world</param>
        /// <param name="effectiveScale">scale of map after layer specific scale factor is applied</param>
        /// <returns>the width covered by the pen</returns>
        protected float GetPenSize(int penIdx, Transformation transf, MapItem skinItem, float effectiveScale)
        {
            PenDescription pen = GetPens(skinItem, effectiveScale)[penIdx];
            // pen is a local copy taken from the list, so normalizing it does not touch the stored
            // description.
            pen.NormalizeSize();
            float penWidth = pen.Size;
            if (pen.Fixation == SizeFixationType.Geo)
            {
                penWidth *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                if (penWidth < pen.MinSize)
                    penWidth = pen.MinSize;
                if (penWidth > pen.MaxSize)
                    penWidth = pen.MaxSize;
            }
            if (penWidth < 3)
                penWidth = 3;
            return penWidth;
        }

        /// <summary>
        /// get the size of the largest pen of this renderer in layout mm
        /// </summary>
        /// <param name="transf">transformation from geo to layout</param>
        /// <param name="skinItem">skin item to convert geo to world</param>
        /// <param name="effectiveScale">scale of map after layer specific scale factor is applied</param>
        /// <returns>the width covered by the pen</returns>
        internal float GetMaxPenSize(Transformation transf, MapItem skinItem, float effectiveScale)
        {
            float result = 0;
            // Only _pens is iterated, while GetPenSize reads GetPens. Overrides of GetPens must
            // return at least as many entries.
            for (int i = 0; i < _pens.Count; i++)
            {
                result = Math.Max(result, GetPenSize(i, transf, skinItem, effectiveScale));
            }
            return result;

        }

        /// <summary>
        /// retrieve size of the maximal drawing rectangle around a point in geographic coordinates in mm
        /// (if it were attached to that exact point the exactly central point while scaling and rotating)
        /// </summary>
        /// <param name="skinItem">trafo geo to 'world', independant of flip and rotation of the map</param>
        /// <param name="transf">trafo of the map, that may scale, rotaet and flip gepgraphic coordinates</param>
        /// <param name="proj">how is the projection calculated</param>
        /// <param name="refPoint">reference point (for central point)</param>
        /// <returns>the width covered by the pen or symbol</returns>
        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            // Point layers reserve room for symbols, and line and polygon layers reserve room for
            // pens.
            if (_layer.Type == LayerType.Point)
                return GetMaxDrawOffset_Symbols(skinItem, transf, proj, refPoint);
            else
                return GetMaxDrawOffset_Pens(skinItem, transf, proj, refPoint);
        }
        
        /// <summary>
        /// needed interface method
        /// </summary>
        public IProjectMember Owner
        {
            get { return this._owner; }
        }

        /// <summary>
        /// needed interface method
        /// </summary>
        public IMapLayer MapLayer
        {
            get { return this._mapLayer; }
        }

        /// <summary>
        /// needed interface method
        /// </summary>
        public virtual ILayer ReferencedLayer
        {
            get { return null; }
        }

        /// <summary>
        /// needed interface method
        /// </summary>
        public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
        {
            // The record is the type, then the data size, then the data. Readers use the size to
            // step over a renderer, so GetDataSize must match what SaveData writes exactly.
            bw.Write(Type);
            bw.Write(GetDataSize(exportHints));
            SaveData(bw, saveBlocks, exportHints);
        }

        /// <summary>
        /// needed interface method, undo-relevant changes in referencecounts of directly referenced members
        /// </summary>
        /// <param name="memento">used to restore the state</param>
        /// <param name="changes">maps regitry keys of directly referenced members to changes in their reference count</param>
        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
        }

        /// <summary>
        /// needed interface method, not supported in this base class
        /// </summary>
        public virtual long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// needed interface method
        /// </summary>
        /// <param name="source">stream to read from</param>
        /// <param name="keyRewriteTable">table containing the transition from old keys to new ones</param>
        public virtual void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
        {
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription sd = _symbols[i];
                if (!sd.IsBound)
                    continue;
                // Only bound symbols carry a resource key. The old integer key is looked up in the
                // rewrite table. A key missing from the table throws KeyNotFoundException.
                int iKey = Tools.GetIntKey(sd.SymbolKey);
                sd.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[iKey]);
                _symbols[i] = sd;
            }

        }

        /// <summary>
        /// needed interface method
        /// </summary>
        /// <param name="destination">all resources are written here</param>
        /// <param name="exportedKeyTable">key order, don't repeat exported Resources, infos on exported resources are entered here</param>
        /// <param name="exportHints">special info for this renderer</param>
        /// <param name="exportedMembers">all exporteded project members are added here</param>
        public virtual void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
        {
            exportHints = null;
            if (destination == null)
                return;
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription sd = _symbols[i];
                // An unbound symbol is bound first so it has a key to export. The bound copy is
                // stored back because SymbolDescription is handled as a value.
                if (!sd.IsBound)
                    _owner.Project.BindSymbol(ref sd);
                _symbols[i] = sd;
                // exportedKeyTable makes sure each resource is written once, even when several
                // symbols or renderers share it.
                if (!exportedKeyTable.ContainsKey(sd.SymbolKey))
                {
                    ((Project)_owner.Project).ExportResource(sd.SymbolKey, destination);
                    exportedKeyTable[sd.SymbolKey] = null;
                    if (exportedMembers != null)
                        exportedMembers.Add((IProjectMember)_owner.Project.GetResource(sd.SymbolKey));
                }
            }
        }
        
        /// <summary>
        /// needed interface method  
        /// </summary>
        /// <param name="destination">layer block is exported here</param>
        /// <param name="objectOrder">all exported objects and their new indices are contained here</param>
        /// <param name="exportHints">special info for this renderer</param>
        public virtual void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
        {
        }
        
        /// <summary>
        /// needed interface method for making a layer copy
        /// </summary>
        public virtual void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
        {
        }

        /// <summary>
        /// needed interface method for rendering registry keys
        /// </summary>
        public long WriteBackInternalOffset
        {
            get { return _writeBackInternalOffset; }
            set { _writeBackInternalOffset = value; }
        }

        /// <summary>
        /// dispose after a revert operation
        /// </summary>
        public virtual void Revert()
        {
            Dispose();
        }

        /// <summary>
        /// allow labeling of an object
        /// </summary>
        /// <param name="unsortedObjectIndex">object to test</param>
        /// <returns>is a label allowed here</returns>
        public virtual bool AllowLabel(int unsortedObjectIndex)
        {
            return true;
        }

        /// <summary>
        /// needed interface method to retrieve the anchor point for a label, throws exception if layer has no geographic data
        /// </summary>
        /// <param name="unsortedObjectIndex">gives an unsorted object in this layer</param>
        /// <param name="lpt">block (point or symbol or centroid), line (nearest point) or polygon (nearest point to boundary)</param>
        /// <param name="labelPoint">only used for polygon and line labels, as starting point for nearest points</param>
        /// <param name="alignment">exactly placed at the point or aligned to square (9 settings are possible, all other values are translated to middle center)</param>
        /// <param name="skinItem">access to projection</param>
        /// <param name="proj">which projection</param>
        /// <param name="tf">which transformation</param>
        /// <param name="centralPoint">central point of the map</param>
        /// <returns>a geographic Point where the label should be placed, (in geo coordinates for polygon and lines)</returns>
        public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
        {
            PointF result;
            // Only point labels are placed against the symbol. All other labels use labelPoint
            // unchanged and force the alignment to MiddleCenter.
            if (_layer.Type == LayerType.Point && lpt == LabelPositionType.Aligned)
            {
                Point loc = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedObjectIndex);
                int symIdx = GetSymbolIndex(unsortedObjectIndex);
                if (symIdx < 0)
                    return loc;
                
                RECTANGLE rect;
                // An index past _symbols uses the default symbol's extent through
                // GetSymbolDescription. Valid indices read from GetSymbols at the map's scale.
                if (symIdx >= _symbols.Count)
                {
                    SymbolDescription symDesc = GetSymbolDescription(symIdx);
                    rect = GetMaxDrawOffset_Symbol(ref symDesc, tf, proj, loc);
                }
                else
                {
                    float effectiveScale = Map.CalcScale(proj, tf, centralPoint, skinItem, _mapLayer);
                    SymbolDescription symDesc = GetSymbols((MapItem)skinItem, effectiveScale)[symIdx];
                    if (!symDesc.OriginalBoundsValid)
                    {
                        ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                        _symbols[symIdx] = symDesc;
                    }
                    rect = GetMaxDrawOffset_Symbol(ref symDesc, tf, proj, loc);
                }
                // The geo location is turned into a layout position and rounded to whole units
                // before the alignment shift.
                result = tf.ApplyForward(proj.Project(loc));
                loc.X = (int)Math.Round(result.X);
                loc.Y = (int)Math.Round(result.Y);
                // rect holds negated symbol extents, so subtracting rect.Top moves a
                // bottom-aligned label past the symbol's top edge. The same holds for each side
                // below. Left and right alignment use the opposite horizontal edge in the same
                // way.
                if (alignment == ContentAlignment.BottomCenter || alignment == ContentAlignment.BottomLeft || alignment == ContentAlignment.BottomRight)
                    loc.Y -= rect.Top;
                if (alignment == ContentAlignment.TopCenter || alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.TopRight)
                    loc.Y -= rect.Bottom;
                if (alignment == ContentAlignment.BottomLeft || alignment == ContentAlignment.MiddleLeft || alignment == ContentAlignment.TopLeft)
                    loc.X -= rect.Right;
                if (alignment == ContentAlignment.BottomRight || alignment == ContentAlignment.MiddleRight || alignment == ContentAlignment.TopRight)
                    loc.X -= rect.Left;
                return loc;
            }
            else
            {
                // The alignment is passed by ref so the caller learns the forced MiddleCenter.
                alignment = ContentAlignment.MiddleCenter;
                result = tf.ApplyForward(proj.Project(labelPoint));
                return new Point((int)Math.Round(result.X), (int)Math.Round(result.Y));
            }
        }

        /// <summary>
        /// set all pen and symbol strokes to constant size while zooming  (fixed or to enlarge while zooming)
        /// </summary>
        /// <param name="pensAreLayout">are the pen sizes actually the sizes given as layout sizes</param>
        /// <param name="symbolsAreLayout">are the symbol sizes actually the sizes given as layout sizes</param>
        /// <param name="fontsAreLayout">are the font sizes actually the sizes given as layout sizes</param>
        /// <param name="ta">transaction to save involved objects</param>
        public virtual void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
        {
            if (_pens != null)
                for (int i = 0; i < _pens.Count; i++)
                {
                    PenDescription pen = _pens[i];
                    if (pensAreLayout)
                    {
                        if (pen.Fixation != SizeFixationType.Layout)
                        {
                            // A memento is saved before each change so undo can restore the pens.
                            // The list entry is replaced because PenDescription is copied by
                            // value.
                            ta.SaveObjectMemento(this);
                            // GeoToLayout turns a map-fixed size into the matching layout size at
                            // the current map.
                            pen.Size = (float)_mapLayer.Map.GeoToLayout(pen.Size);
                            pen.Fixation = SizeFixationType.Layout;
                            _pens[i] = pen;
                        }
                    }
                    else
                    {
                        if (pen.Fixation != SizeFixationType.Geo)
                        {
                            ta.SaveObjectMemento(this);
                            // Before switching to map fixation, the limits are widened to include
                            // the current layout size. The clamp in the size methods then keeps
                            // the present size reachable.
                            pen.MinSize = Math.Min(pen.MinSize, pen.Size);
                            pen.MaxSize = Math.Max(pen.MaxSize, pen.Size);
                            pen.Size = (float)_mapLayer.Map.LayoutToGeo(pen.Size);
                            pen.Fixation = SizeFixationType.Geo;
                            _pens[i] = pen;
                        }
                    }
                }

            if (_symbols != null)
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolDescription sym = _symbols[i];
                    if (symbolsAreLayout)
                    {
                        if (sym.Fixation != SizeFixationType.Layout)
                        {
                            ta.SaveObjectMemento(this);
                            sym.Size = (float)_mapLayer.Map.GeoToLayout(sym.Size);
                            sym.Fixation = SizeFixationType.Layout;
                            _symbols[i] = sym;
                        }
                    }
                    else
                    {
                        if (sym.Fixation != SizeFixationType.Geo)
                        {
                            ta.SaveObjectMemento(this);
                            // The same widening as for pens keeps the current symbol size inside
                            // [MinSize, MaxSize].
                            sym.MinSize = Math.Min(sym.MinSize, sym.Size);
                            sym.MaxSize = Math.Max(sym.MaxSize, sym.Size);
                            sym.Size = (float)_mapLayer.Map.LayoutToGeo(sym.Size);
                            sym.Fixation = SizeFixationType.Geo;
                            _symbols[i]= sym;
                        }
                    }
                }
        }
        
        /// <summary>
        /// called upon deconstruction
        /// </summary>
        public virtual void Dispose()
        {
            // The lists are set to null. Any later call that reaches _symbols, _pens or _brushes
            // then throws NullReferenceException.
            _symbols = null;
            _pens = null;
            _brushes = null;
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// garbage collection
        /// </summary>
        ~RendererBase()
        {
            // The finalizer only runs when Dispose was never called, because Dispose suppresses
            // finalization.
            if (!_disposed)
                Dispose();
        }

        protected void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // The legend is refreshed only on the post-event, not on the pre-event.
            if (postEvent)
            {
                LegendUpdate();
            }
        }

        /// <summary>
        /// throws a NotSupportedException in this base class, needed for symbol renderers for instance, but not for histogram renderers
        /// </summary>
        public virtual bool AdjustLegendAutomatically
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// throws a NotSupportedException in this base class, needed for symbol renderers for instance, but not for histogram renderers
        /// </summary>
        public virtual bool ShowLegendObjectCount
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// throws a NotSupportedException in this base class, needed for symbol renderers for instance, but not for histogram renderers
        /// </summary>
        public virtual string LegendTitle
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// throws a NotSupportedException in this base class, needed for symbol renderers for instance, but not for histogram renderers
        /// </summary>
        public virtual string LegendSubtitle
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// throws a NotSupportedException in this base class, needed for symbol renderers for instance, where columns can be manually set up
        /// </summary>
        public virtual int LegendColumns
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// certain renderer types have to work with specialized interfaces (implemented in additional renderers)
        /// </summary>
        public bool SupportsRectangle
        {
            get { return _layer.Type == LayerType.Point; }
        }

        /// <summary>
        /// needed interface method, a rectangle is possible if this layer is a point layer
        /// </summary>
        /// <param name="objectIndex">object in the layer to be considered</param>
        /// <param name="skinItem">transformation to use layout</param>
        /// <returns>rectangle aound respective symbol</returns>
        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
        {
            float effectiveScale = skinItem.Map.Scale;
            // For this skin item type, the map scale is divided by the background scale factor
            // before the symbol is sized.
            if (skinItem is MapMixin)
                effectiveScale /= skinItem.Map.BackgroundScaleFactor;
            return GetSymbolRectangle_UnsortedIndex(objectIndex, skinItem, effectiveScale);
        }


        /// <summary>
        /// check for resources used by this renderer
        /// </summary>
        /// <param name="usedResources"> resources currently used from the entire layer, are added to this table</param>
        public virtual void GetUsedResources(Dictionary<string, bool> usedResources)
        {
            // single line pens or brushes are not needed so far
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription sd = _symbols[i];
                if (!sd.IsBound)
                    _owner.Project.BindSymbol(ref sd);
                _symbols[i] = sd;
                // Every symbol is bound first so its key exists. Unbound symbols thus become bound
                // as a side effect.
                usedResources[sd.SymbolKey] = true;
            }
            UpdateChildAttributes();
        }


        /// <summary>
        /// inheriting classes can call this method if a simply iteration over the data cannot be performed due to compatibility reasons
        /// or they indicate that they need access to indices on a project level
        /// </summary>
        public virtual bool UsesIndividualPens
        {
            get
            {

                // single line pens or brushes are not needed so far
                if (_layer.Type == LayerType.Polygon)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// inheriting classes can call this method if a simply iteration over the data cannot be performed due to compatibility reasons
        /// </summary>
        public virtual bool UsesIndividualBrushes
        {
            get { return false; }
        }

        /// <summary>
        /// inheriting classes can call this method if a simply iteration over the data cannot be performed due to compatibility reasons
        /// </summary>
        public virtual bool UsesIndividualSymbols
        {
            get { return false; }
        }

        /// <summary>
        /// layer redraw operation
        /// </summary>
        /// <param name="ta">transaction instance</param>
        /// <param name="postEvent">true for later, false for now</param>
        /// <param name="args">custom event types</param>
        public void RedrawOnEvent(Transaction ta, bool postEvent, object[] args)
        {
            if (_layer.Type == LayerType.Point)
                EventHub.FireEvent(ta, this, EventHub.EventType.SymbolRedrawn, postEvent, args);
            IProjection proj = _mapLayer.Map.Projection;
            Transformation tf = _mapLayer.Map.Transformation;

            Point refPoint =_mapLayer.Map.CentralPoint;
            RectF world = new RectF(((Map)_mapLayer.Map).EffectiveRectangle);
            
            // Without an object range, or with a range spanning more than 25, the whole layer box
            // is redrawn instead of each object's box.
            if (args == null || args.Length==0 || !(args[0] is EventHub.ObjectRange) || ((EventHub.ObjectRange)args[0]).MaxSpan>25)
            {
                // If the layer's default projection differs from the map's, the projected layer
                // box cannot be used. The whole map is invalidated with an infinite rectangle.
                if (!(_layer.DefaultProjection.Equals(proj))) // extreme compensation, may even
                    // be a too poor compensation (take all vert, horz, diag, non-diag into account?
                {
                    _mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
                    return;
                }
                RectF layoutBox = tf.ApplyForward(_layer.ProjectedBoundingBox, true);
                if (_layer.Type == LayerType.Point)
                {
                    RectF maxSymSize = new RectF();
                    for (int i = 0; i < _symbols.Count; i++)
                        maxSymSize = maxSymSize.CombineL(GetSymbolSize(i, tf, _mapLayer, _mapLayer.Map.Scale));
                    layoutBox = layoutBox.Extend(maxSymSize);
                }
                else
                {
                    float maxPenSize = 0;
                    for (int i = 0; i < _pens.Count; i++)
                    {
                        maxPenSize = Math.Max(maxPenSize, GetPenSize(i, tf, _mapLayer, _mapLayer.Map.Scale));
                    }

                    // Half the widest pen is added because a stroke reaches half its width beyond
                    // the geometry.
                    layoutBox = layoutBox.ExtendL(maxPenSize / 2);
                }
                _mapLayer.AddRedrawRectangle(layoutBox, false);
                return;
            }
            EventHub.ObjectRange or = (EventHub.ObjectRange)args[0];
            // Each object in the range gets its own redraw rectangle, widened by its own symbol or
            // half its pen width.
            foreach (int i in or.UnsortedIndices(_layer))
            {
                BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(i);
            
                RectF layoutBox = tf.ApplyForward(proj.Project(box), true);
                if (_layer.Type == LayerType.Point)
                    layoutBox = layoutBox.Extend(GetSymbolSize_UnsortedIndex(i, _mapLayer, tf, proj, refPoint));
                else
                    layoutBox = layoutBox.ExtendL(GetPenSize_UnsortedIndex(i, _mapLayer, tf, proj, refPoint) / 2);
                _mapLayer.AddRedrawRectangle(layoutBox, false);
            }
        }

        /// <summary>
        /// converts a label point from layout back to geo coordinates
        /// </summary>
        public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
        {
            bool fatalError;
            // The object index is not used, so every label point is converted by projection and
            // transformation alone.
            return Map.LayoutToGeo(projection, transformation, labelPoint, out fatalError);
        }

        /// <summary>
        /// empty implementation here
        /// </summary>
        public void AddRedrawIndex(Column col, int objIndex, bool onlyActiveUser)
        {
        }
        
        /// <summary>
        /// attribute query is supported always by default
        /// </summary>
        public bool SupportsAttributeQuery
        {
            get { return true; }
        }
        
        /// <summary>
        /// needed to implement this method in case several renderers share a color or lion table or other data
        /// </summary>
        public virtual void UpdateReferences()
        {
        }

        /// <summary>
        /// needed to implement this method to be sure that custom schema definitions are in place before writing them out
        /// </summary>
        public virtual ushort GetMinimumVersion(bool keepLow)
        {
            // The base renderer requires version 256 at least.
            return 256; // actually base classes would have to be considered
        }

        /// <summary>
        /// import method needed in implementing XML export/import
        /// </summary>
        public virtual void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue)
        {
            FinishImport(source, keyRewriteTable);
        }

        /// <summary>
        /// called when imports are reverted
        /// </summary>
        public virtual void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
        }

        #endregion
    }

}
