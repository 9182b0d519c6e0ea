using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Xml;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    #region class SymbolRendererBase

    /// <summary>
    /// Implements the rendering of backend symbols.
    /// </summary>
    public abstract class SymbolRendererBase : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        protected ProjectMember _owner;
        protected MapLayer _mapLayer;
        protected Layer _layer;
        protected bool _disposed;
        protected List<SymbolDescription> _symbols;
        protected int _projectID;
        protected long _writeBackInternalOffset;
        protected bool _drawObjects;
        protected bool _drawTransparent;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The layer that owns this renderer.</param>
        /// <param name="mapLayer">The MapLayer this renderer renders for.</param>
        /// <param name="br">The reader to read the symbol data from. This parameter may 
        /// be null for new objects, whose data is queried from their components.</param>
        /// <param name="writeBackOffset">The offset in bytes of renderer data inside of the project file data.</param>
        public SymbolRendererBase(ProjectMember owner, MapLayer mapLayer, BinaryReader br, long writeBackOffset)
        {
            // An owner that is a Layer is used directly; otherwise the layer is taken from the map
            // layer, so _layer is set in both cases.
            _owner = owner;
            _mapLayer = mapLayer;
            if (_owner is Layer)
                _layer = (Layer)owner;
            else
                _layer = (Layer)_mapLayer.Layer;

            _symbols = new List<SymbolDescription>();
            _writeBackInternalOffset = writeBackOffset;
            // The project ID is captured once here and is not updated if the owner moves to
            // another project.
            _projectID = ((Project)_owner.Project).ID;
            _drawObjects = false;
            _drawTransparent = true;
            _disposed = false;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The layer that owns this renderer.</param>
        /// <param name="mapLayer">The MapLayer this renderer renders for.</param>
        public SymbolRendererBase(ProjectMember owner, MapLayer mapLayer)
            : this(owner, mapLayer, null, -1)
        {
        }

        /// <summary>
        /// Signals whether object with given event type should be persisted for replay support.
        /// </summary>
        /// <param name="type">The event type to be checked.</param>
        /// <returns>Returns true if persisting is requested.</returns>
        public bool SaveForReplay(EventHub.EventType type)
        {
            return true;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~SymbolRendererBase()
        {
            // Dispose also suppresses finalization, so an explicit Dispose keeps this branch from
            // running again.
            if(!_disposed)
                Dispose();
        }

        #region IBackendRenderer implementation
        public abstract IBackendRenderer CreateCopy(IMapLayer forMapLayer);
        public abstract object GetParameter(string paramKey, params object[] keys);
        public abstract ushort Type
        { get; }
        public abstract void SetParameter(string paramKey, params object[] parameters);
        /// <summary>
        /// Returns the symbol index for a untransformed object index. 
        /// Is implemented by the derived classes depending on the symbol structure.
        /// </summary>
        /// <param name="objectIndex">The untransformed index to get the symbol index for.</param>
        /// <returns>The corresponding symbol index.</returns>
        protected abstract int GetSymbolIndex(int objectIndex);
        #endregion

        #region IPersistObject implementation
        public abstract void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints);
        #endregion

        #region IUndoSubject implementation
        public abstract IMemento CreateMemento();
        public abstract void RestoreState(IMemento memento);


        
        public abstract void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable);
        #endregion

        #region ILegendUpdater implementation
        public abstract bool LegendUpdate();
        #endregion

        #region IHasLegendItSelf implementation
        public abstract MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale);
        #endregion

        #region IHasChildAttributes implementation
        protected abstract void UpdateChildAttributes();
        protected abstract bool UsesColumn(int columnID);
        #endregion

        #region IPersistInXml implementation
        public abstract XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints);
        public abstract void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue);
        #endregion

        #region ITestReallocation implementation
        public abstract void TestRealloc(Dictionary<string,long> updates);
        #endregion
        #region IEventSource implementation

        /// <summary>
        /// A path that describes the object that uses this instance of the actual type (also called keyChain or keyTrail).
        /// This property is required for finding the infamous Record during replay actions.
        /// </summary>
        public object[] ChangePath
        {
            get
            {
                // The map layer's path is preferred so that replay finds this renderer in the
                // right map; the layer's path is used only when the renderer is bound directly to
                // a layer.
                if (_mapLayer != null)
                    return _mapLayer.ChangePath;
                else
                    return _layer.ChangePath;
            }
        }

        /// <summary>
        /// A method when dependencies to other objects shall be initialized so that events of those objects are propagated to this object.
        /// In most cases this methods calls EventHub.AddDependency().
        /// </summary>
        public virtual void InitDependencies()
        {
        }

        #endregion
        /// <summary>
        /// Returns the position of the symbol in the symbol list and
        /// adds a new symbol if it's not included. If the position exceeds
        /// a limit new transactions are started to ensure correct data indexing.
        /// </summary>
        /// <param name="symbol">The symbol to return the position for.</param>
        /// <returns>The position of the symbol in the internal list.</returns>
        protected int GetInternalIndex(SymbolDescription symbol)
        {
            // SymbolEqualsWithoutBinding takes both descriptions by ref and may update them, so
            // each entry is written back whether or not it matches.
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription sym1 = _symbols[i];
                if (_owner.Project.SymbolEqualsWithoutBinding(ref sym1, ref symbol))
                {
                    _symbols[i] = sym1;
                    return i;
                }
                _symbols[i] = sym1;
            }

            // The memento is saved before the list grows so that undo restores the list without
            // the new symbol. Existing symbols are reused and take no memento, so duplicates share
            // one index.
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);

            _symbols.Add(symbol);

            return _symbols.Count - 1;
        }
        /// <summary>
        /// Retrieves the symbol description that corresponds to a symbol index (index within the pattern, NOT
        /// within the symbol list). Returns a default symbol if the index does not exist.
        /// </summary>
        /// <param name="index">The index to lookup.</param>
        /// <returns>The symbol at that index or a default one.</returns>
        protected SymbolDescription GetSymbolDescription(int index)
        {
            // Indices outside the list, including negative ones, fall back to a default symbol
            // instead of throwing.
            if ((index < 0) || (index >= _symbols.Count))
                return SymbolDescription.CreateDefault();
            return (SymbolDescription)_symbols[index];
        }

        /// <summary>
        /// Fires the symbol redraw event and registers the areas to be redrawn.
        /// </summary>
        /// <param name="ta"></param>
        /// <param name="postEvent"></param>
        /// <param name="args"></param>
        public void RedrawOnEvent(Transaction ta, bool postEvent, object[] args)
        {
            // The event is fired before the redraw areas are computed, so listeners see it even
            // when the whole layer is invalidated below.
            EventHub.FireEvent(ta, this, EventHub.EventType.SymbolRedrawn,
                postEvent, args);
            IProjection proj = _mapLayer.Map.Projection;
            Transformation transf = _mapLayer.Map.Transformation;
            Point refPoint = _mapLayer.Map.CentralPoint;

            // Only an ObjectRange in the first argument allows a partial redraw; any other or
            // missing argument invalidates everything.
            if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange)
            {
                EventHub.ObjectRange or = (EventHub.ObjectRange)args[0];
                // If the span of the union range of changed objects doesn't
                // exceed a certain limit, we can redraw only the union range;
                // else, we have to update the layer's whole extend.
                if (or.MaxSpan > 25)
                {
                    // The layer's projected bounding box is only valid in its default projection.
                    // With any other projection the whole map is invalidated.
                    if (_layer.DefaultProjection.Equals(proj))
                    {
                        // Try a global redraw of this layer
                        RectF newRect = transf.ApplyForward(_layer.ProjectedBoundingBox, true);
                        RectF extendRect = new RectF();
                        // The layer box is grown by the union of all symbol extents so that
                        // symbols sticking out past the outermost anchors are redrawn too.
                        for (int i = 0; i < _symbols.Count; i++)
                        {
                            extendRect = extendRect.CombineL(GetSymbolSize(i, transf));
                        }
                        newRect = newRect.Extend(extendRect);
                        _mapLayer.AddRedrawRectangle(newRect, false);
                    }
                    else
                    {
                        // Left and bottom are negative infinity and top and right are positive
                        // infinity, so this rectangle covers the whole map with Y growing upwards.
                        _mapLayer.AddRedrawRectangle(new RectF(Single.NegativeInfinity, Single.PositiveInfinity,
                        Single.PositiveInfinity, Single.NegativeInfinity), false);
                    }
                    return;
                }

                // With 25 or fewer changed objects, each one gets a small rectangle: its anchor
                // point grown by its own symbol extent.
                foreach (int i in or.UnsortedIndices(_layer))
                {
                    Point objPoint;
                    if (_layer.Type == LayerType.Object)
                        objPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                    else
                        objPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                    PointF cPoint = transf.ApplyForward(proj.Project(objPoint));
                    RectF rectPoint = new RectF(cPoint.X, cPoint.Y, cPoint.X, cPoint.Y);
                    rectPoint = rectPoint.Extend(GetSymbolSize_UnsortedIndex(i, transf, proj, refPoint));

                    _mapLayer.AddRedrawRectangle(rectPoint, false);
                }
            }   // if( args != null etc)
            else
            {
                _mapLayer.AddRedrawRectangle(new RectF(Single.NegativeInfinity, Single.PositiveInfinity,
                     Single.PositiveInfinity, Single.NegativeInfinity), false);
            }
        }

        /// <summary>
        /// Calculates the size of a symbol.
        /// </summary>
        /// <param name="unsortedIndex">The unsorted index of the object to get the symbol size for.</param>
        /// <param name="transf">The map transformation the symbol is drawn with.</param>
        /// <param name="proj">The projection of the symbol map.</param>
        /// <param name="refPoint">The map's central point.</param>
        /// <returns>A RectF with the maximum offsets from the draw point.</returns>
        protected RectF GetSymbolSize_UnsortedIndex(int unsortedIndex, Transformation transf, IProjection proj,
            Point refPoint)
        {
            int symIdx = GetSymbolIndex(unsortedIndex);

            // Objects without a valid symbol add no extent, so only their anchor point is redrawn.
            if (symIdx < 0 || symIdx >= _symbols.Count)
                return new RectF();

            return GetSymbolSize(symIdx, transf);
        }

        /// <summary>
        /// Calculates the size of a symbol.
        /// </summary>
        /// <param name="symIdx">The symbol index of the symbol.</param>
        /// <param name="transf">The map transformation the symbol is drawn with.</param>
        /// <returns>A RectF with the maximum offsets from the draw point.</returns>
        protected RectF GetSymbolSize(int symIdx, Transformation transf)
        {
            // The result is relative to the hot spot, with Y upwards. Left and bottom are negative
            // offsets; right and top are positive.
            SymbolDescription symDesc = _symbols[symIdx];
            float pointSize = symDesc.Size;
            if (symDesc.Fixation == SizeFixationType.Geo)
            {
                // Scale-dependent symbols grow with the geometric mean of both axis scales, then
                // are clamped to MinSize..MaxSize. For example, scales 2 and 8 give a factor of 4,
                // so size 5 becomes 20 before clamping.
                pointSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                if (pointSize < symDesc.MinSize)
                    pointSize = symDesc.MinSize;
                if (pointSize > symDesc.MaxSize)
                    pointSize = symDesc.MaxSize;
            }
            // Symbols smaller than 2 units are treated as a single dot with a fixed one-unit
            // margin all round.
            if (pointSize >= 2f)
            {
                PointF symbolSpot = symDesc.HotSpot;

                // The original bounds are loaded lazily and stored back in the list, so the load
                // happens only once per symbol.
                if (symDesc.OriginalBoundsValid == false)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[symIdx] = symDesc;
                }
                RectangleF sizeRect = symDesc.OriginalBounds;
                float width = sizeRect.Width;
                float height = sizeRect.Height;

                // The hot spot is given in percent of the symbol box. 50/50 puts the draw point at
                // the centre.
                float xFactor = symbolSpot.X / 100f;
                float yFactor = symbolSpot.Y / 100f;

                // GetGdiPlusSymbol() adjust height and width (GdiPlusSymbol.cs)
                if (width > height)
                {
                    // The longer side is set to pointSize and the aspect ratio is kept. For
                    // example, bounds of 40x20 at size 10 give 10x5, and a 50/50 hot spot then
                    // yields (-5, 2.5, 5, -2.5).
                    height = (height * pointSize / width);
                    width = pointSize;
                }
                else
                {
                    width = (width * pointSize / height);
                    height = pointSize;
                }

                return new RectF(-xFactor * width, yFactor * height,
                    (1.0f - xFactor) * width,
                    (yFactor - 1.0f) * height);
            }
            else // pointsize == 1
                return new RectF(-1.0f, 1.0f, 1.0f, -1.0f);
        }

        /// <summary>
        /// Destructor impl.
        /// </summary>
        public virtual void Destroy()
        {
            Dispose();
        }

        /// <summary>
        /// Initializes one symbol of a drawing context if not already
        /// done before.
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="initialized"></param>
        /// <param name="index"></param>
        protected virtual void InitSymbol(DrawManager dm, ref bool[] initialized, int index)
        {
            InitSymbol(dm, ref initialized, index, null);
        }

        /// <summary>
        /// Initializes one symbol of a drawing context if not already
        /// done before. If <paramref name="individualRenderer"/> is not null, the
        /// symbol is set up once for each symbol size of that renderer.
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="initialized"></param>
        /// <param name="index"></param>
        /// <param name="individualRenderer"></param>
        protected void InitSymbol(DrawManager dm, ref bool[] initialized, int index, IndividualRenderer individualRenderer)
        {
            // With an individual renderer, each symbol gets one slot per size from that renderer.
            // Slot = symList.Count * index + i.
            if (individualRenderer != null)
            {
                float scale = Map.CalcScale(dm.Projection, dm.Transformation, dm.ReferencePoint, dm.SkinItem, _mapLayer);
                IList<SymbolDescription> symList = individualRenderer.GetSymbols(dm.SkinItem as MapItem, scale);

                if (initialized == null)
                {
                    // One extra slot follows all the others for the default symbol. For example, 3
                    // symbols and 2 sizes give 7 slots, the default in slot 6, and symbol 1 in
                    // slots 2 and 3.
                    dm.InitSymbols(_symbols.Count * symList.Count + 1);
                    // initialized is indexed by symbol, not by slot, so all sizes of a symbol are
                    // set up together the first time it is met.
                    initialized = new bool[_symbols.Count];
                    dm.SetupSymbol(_symbols.Count * symList.Count, SymbolDescription.CreateDefault(), _owner.Project);
                }


                if (!initialized[index])
                {
                    SymbolDescription sym = _symbols[index];
                    for (int i = 0; i < symList.Count; i++)
                    {
                        SymbolDescription desc = symList[i];
                        // Only the size fields come from the individual renderer; shape, colour
                        // and hot spot stay those of the renderer's own symbol.
                        sym.Size = desc.Size;
                        sym.MinSize = desc.MinSize;
                        sym.MaxSize = desc.MaxSize;
                        sym.Fixation = desc.Fixation;

                        dm.SetupSymbol(symList.Count * index + i, sym, _owner.Project);
                    }
                    initialized[index] = true;
                }
            }
            else
            {
                // Here the slot equals the symbol index, and the default symbol sits in slot
                // _symbols.Count.
                if (initialized == null)
                {
                    dm.InitSymbols(_symbols.Count + 1);
                    initialized = new bool[_symbols.Count];
                    dm.SetupSymbol(_symbols.Count, SymbolDescription.CreateDefault(), _owner.Project);
                }

                if (!initialized[index])
                {
                    dm.SetupSymbol(index, (SymbolDescription)_symbols[index], _owner.Project);
                    initialized[index] = true;
                }
            }
        }

        /// <summary>
        /// Does something with the draw manager before the first symbol is setup.
        /// </summary>
        protected virtual void BeginDraw()
        { }

        private IndividualRenderer GetObjectRenderer()
        {
            foreach (IBackendRenderer rend in _mapLayer.Renderers)
            {
                // Type 1 is taken as the individual renderer, and the first match wins.
                if (rend.Type == 1)
                    return (IndividualRenderer)rend;
            }
            return null;
        }

        /// <summary>
        /// Draws symbols for points whose anchor point is within a certain geographic region.
        /// </summary>
        /// <param name="geoBox">The geographic region to be redrawn.</param>
        /// <param name="drawManager">The drawing context.</param>
        /// <param name="dmBuffer">The drawing context dependent buffer.</param>
        /// <param name="safeGeoDistance">Some distance within which a geo point is regarded equal.</param>
        public virtual void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
            int safeGeoDistance, int[] sortedIndices)
        {
            // Object layers draw their own geometry, so the individual renderer is only consulted
            // for the other layer types.
            if (_drawObjects && _layer.Type != LayerType.Object)
            {
                IndividualRenderer objRenderer = GetObjectRenderer();
                if (objRenderer != null)
                {
                    // Area layers are drawn filled only when transparency is off; every other case
                    // draws transparently. The symbols are then drawn on top.
                    if (_layer.Type == LayerType.Area && _drawTransparent == false)
                    {
                        objRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);

                    }
                    else
                    {
                        objRenderer.DrawTransparent(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
                    }
                }
            }

            this.BeginDraw();
            bool[] initialized = null;

            // The visible area is grown by the largest symbol offsets so that symbols whose anchor
            // lies just outside, but whose glyph reaches in, are still drawn.
            RectF drawArea = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            RECTANGLE maxOffsets = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            drawArea.Left += maxOffsets.Left;
            drawArea.Right += maxOffsets.Right;
            drawArea.Top += maxOffsets.Top;
            drawArea.Bottom += maxOffsets.Bottom;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (!_mapLayer.IsObjectVisible_Impl(i))
                    continue;
                // BinarySearch requires sortedIndices to be in ascending order. A null array means
                // all objects.
                if (sortedIndices != null && Array.BinarySearch<int>(sortedIndices, i) < 0)
                    continue;

                Point geoPoint;
                // Object layers place the symbol at the object centroid; other layers use the map
                // layer's anchor point. The other methods here use the same choice.
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                PointF drawPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));
                if (!drawArea.ContainsL(drawPoint))
                    continue;

                int symIdx = GetSymbolIndex(i);
                // A negative symbol index means the object has no symbol and is skipped.
                if (symIdx < 0)
                    continue;

                // Symbols are set up lazily, only those actually used in this pass. initialized
                // starts null so the first call sizes the draw manager.
                InitSymbol(drawManager, ref initialized, symIdx);

                drawManager.DrawSymbol(geoPoint, symIdx);
            }
        }

        /// <summary>
        /// Draws symbol selection marks for points whose anchor point is within a certain geographic region.
        /// </summary>
        /// <param name="geoBox">The geographic region to be redrawn.</param>
        /// <param name="drawManager">The drawing context.</param>
        /// <param name="dmBuffer">The drawing context dependent buffer.</param>
        /// <param name="safeGeoDistance">Some distance within which a geo point is regarded equal.</param>
        /// <param name="toggle">True for toggld status.</param>
        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            this.DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
        }


        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
            int safeGeoDistance, bool toggle)
        {
            // Unlike Draw, the selection is handed entirely to the individual renderer when one
            // exists, and no symbol marks are drawn.
            if (_drawObjects && _layer.Type != LayerType.Object)
            {
                IndividualRenderer objRenderer = GetObjectRenderer();
                if (objRenderer != null)
                {
                    objRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
                    return;
                }
            }

            bool[] initialized = null;

            RectF drawArea = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            RECTANGLE maxOffsets = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            drawArea.Left += maxOffsets.Left;
            drawArea.Right += maxOffsets.Right;
            drawArea.Top += maxOffsets.Top;
            drawArea.Bottom += maxOffsets.Bottom;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;

                // In toggle mode only objects whose selection changed are marked; otherwise all
                // selected objects are marked.
                if (toggle)
                {
                    if (!ulv.SelectionChanged_Unsorted(i))
                        continue;
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(i))
                        continue;
                }

                Point geoPoint;
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                PointF drawPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));
                if (!drawArea.ContainsL(drawPoint))
                    continue;

                int symIdx = GetSymbolIndex(i);
                if (symIdx < 0)
                    continue;

                InitSymbol(drawManager, ref initialized, symIdx);

                drawManager.MarkSymbol(geoPoint, symIdx);
            }
        }



        /// <summary>
        /// Draws symbol IDs for points whose anchor point is within a certain geographic region
        /// and records the drawn object indices.
        /// </summary>
        /// <param name="geoBox">The geographic region to be redrawn.</param>
        /// <param name="drawManager">The drawing context.</param>
        /// <param name="dmBuffer">The drawing context dependent buffer.</param>
        /// <param name="safeGeoDistance">Some distance within which a geo point is regarded equal.</param>
        /// <param name="mapping">The list the drawn object indices are added to; the position is the drawn ID.</param>
        /// <param name="visible">Whether visible or invisible objects are drawn.</param>
        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            if (_drawObjects && _layer.Type != LayerType.Object)
            {
                IndividualRenderer objRenderer = GetObjectRenderer();
                if (objRenderer != null)
                {
                    objRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                    return;
                }
            }

            bool[] initialized = null;

            RectF drawArea = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            RECTANGLE maxOffsets = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            drawArea.Left += maxOffsets.Left;
            drawArea.Right += maxOffsets.Right;
            drawArea.Top += maxOffsets.Top;
            drawArea.Bottom += maxOffsets.Bottom;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                // XOR draws visible objects when visible is true and only invisible ones when it
                // is false.
                if (visible ^ _mapLayer.IsObjectVisible_Impl(i))
                    continue;

                Point geoPoint;
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                PointF drawPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));
                if (!drawArea.ContainsL(drawPoint))
                    continue;

                int symIdx = GetSymbolIndex(i);
                if (symIdx < 0)
                    continue;

                InitSymbol(drawManager, ref initialized, symIdx);
                int index;
                // Don't change this to avoid amibugities because Checkin/Checkout() was not 
                // found to be MT safe under all circumstances
                ThreadSync.Enter(mapping);
                try
                {
                    // The drawn ID is the position in mapping, so reading Count and adding must
                    // happen under one lock. Otherwise two threads could get the same ID.
                    index = mapping.Count;
                    mapping.Add(i);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }

                // End of problem-area

                drawManager.DrawSymbolID(geoPoint, symIdx, index);
            }
        }

        /// <summary>
        /// Invokes an action for each (visible) object whose anchor point is inside
        /// a specified region.
        /// </summary>
        /// <param name="geoBox">The bounding box of the region.</param>
        /// <param name="drawManager">The drawing context.</param>
        /// <param name="dmBuffer">The drawing context dependent buffer.</param>
        /// <param name="safeGeoDistance">Distance map units below which anchor point coordinates are believed to be equal.</param>
        /// <param name="action">The action to be invoked.</param>
        /// <param name="testInvisibleObjects">Whether invisible objects should be tested.</param>
        public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
            int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            if (_drawObjects && _layer.Type != LayerType.Object)
            {
                IndividualRenderer objRenderer = GetObjectRenderer();
                if (objRenderer != null)
                {
                    objRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer,
                        safeGeoDistance, action, testInvisibleObjects);
                    return;
                }
            }

            // Hit testing here uses the anchor point alone; the symbol extent is not considered.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(i))
                    continue;

                Point geoPoint;
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                if (drawManager.GeoPointInsideRegion(geoPoint))
                    action(i);
            }
        }

        /// <summary>
        /// Queries dimension-like information about the rendering elements of this renderer.
        /// </summary>
        /// <param name="onlySelected">Whether to query only visible elements or all.</param>
        /// <param name="skinItem">The skin item (map) to determine projection and transformation.</param>
        /// <param name="ulv">The user layer view to get the selection status from. May be null if onlySelected is false.</param>
        /// <param name="keyList">A collection of keys to restrict the computation to if onlySelected is false, else ignored.</param>
        /// <returns>The rectangle (in layout units) the elements occupy.</returns>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
        {
            int[] keys = null;
            if (keyList != null)
            {
                // The keys are copied before sorting so the caller's array is not reordered.
                // Sorting is needed for BinarySearch below.
                keys = (int[])keyList.Clone();
                Array.Sort(keys);
            }

            ((Layout)_mapLayer.Map.Layout).ReadLock();
            _layer.ReadLock();

            // The start rectangle is inverted so the first CombineL replaces it. If no object
            // qualifies, the inverted rectangle is returned.
            RectF fitRect = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            if (_drawObjects && _layer.Type != LayerType.Object)
            {
                IndividualRenderer objRenderer = GetObjectRenderer();
                if (objRenderer != null)
                    fitRect = objRenderer.GetFitRectangle(onlySelected, skinItem, ulv, null);
            }


            // One extra slot holds the offsets of the default symbol.
            RECTANGLE[] maxOffsets = new RECTANGLE[_symbols.Count + 1];
            Map map = skinItem.Map as Map;
            Transformation transf = map.Transformation;
            IProjection proj = map.Projection;
            Point refPoint = map.CentralPoint;
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription symDesc = _symbols[i];
                if (symDesc.OriginalBoundsValid == false)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[i] = symDesc;
                }
                maxOffsets[i] = this.GetMaxDrawOffset_Symbol(ref symDesc, transf, proj, refPoint);
            }

            SymbolDescription defaultSym = SymbolDescription.CreateDefault();
            maxOffsets[_symbols.Count] = this.GetMaxDrawOffset_Symbol(ref defaultSym, transf, proj, refPoint);

            for (int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (onlySelected)
                {
                    // ulv must not be null when onlySelected is true.
                    if (!ulv.IsSelected_Unsorted(i))
                        continue;
                }
                else
                {
                    if (!_mapLayer.IsObjectVisible_Impl(i))
                        continue;
                }

                if (keys != null && Array.BinarySearch<int>(keys, _layer.UnsortedIndexToKey_Impl(i)) < 0)
                    continue;

                Point geoPoint;
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);

                int symIdx = GetSymbolIndex(i);
                if (symIdx < 0)
                    continue;
                // Offsets point from the symbol towards the draw point, so they are negated and
                // swapped to get the symbol box around the point.
                RectF bounds = new RectF(-maxOffsets[symIdx].Right, -maxOffsets[symIdx].Bottom,
                                        -maxOffsets[symIdx].Left, -maxOffsets[symIdx].Top);
                // transform bounds
                PointF translate = transf.ApplyForward(proj.Project(geoPoint));
                bounds.Left += translate.X;
                bounds.Right += translate.X;
                bounds.Top += translate.Y;
                bounds.Bottom += translate.Y;

                fitRect = fitRect.CombineL(bounds);
            }
            return fitRect;
        }
        /// <summary>
        /// This has the opposite sign convention to GetSymbolSize and truncates sizes to whole
        /// units. For example, 40x20 at size 10 with a 50/50 hot spot gives width 10 and height 5,
        /// and an offset box starting at (-5, 2.5) with height -5.
        /// </summary>
        private RECTANGLE GetMaxDrawOffset_Symbol(ref SymbolDescription symbol, Transformation transf, IProjection proj, Point refPoint)
        {
            _owner.ReadLock();
            RECTANGLE rect = new RECTANGLE(0, 0, 0, 0);
            float pointSize = symbol.Size;
            if (symbol.Fixation == SizeFixationType.Geo)
            {
                pointSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                if (pointSize < symbol.MinSize)
                    pointSize = symbol.MinSize;
                if (pointSize > symbol.MaxSize)
                    pointSize = symbol.MaxSize;
            }
            if (pointSize >= 2f)
            {
                PointF symbolSpot = symbol.HotSpot;

                // Unlike GetSymbolSize, loaded bounds only reach the caller's copy through ref;
                // callers write them back themselves.
                if (symbol.OriginalBoundsValid == false)
                    ((Project)_owner.Project).LoadSymbolBounds(ref symbol);
                RectangleF sizeRect = symbol.OriginalBounds;
                int width = (int)sizeRect.Width;
                int height = (int)sizeRect.Height;

                float xFactor = symbolSpot.X / 100f;
                float yFactor = symbolSpot.Y / 100f;
                // GetGdiPlusSymbol() adjust height and width (GdiPlusSymbol.cs)
                if (width > height)
                {
                    height = (int)(height * pointSize / width);
                    width = (int)(pointSize);
                }
                else
                {
                    // Truncation to int happens before scaling, so symbols less than one unit high
                    // or wide lose that side entirely.
                    width = (int)(width * pointSize / height);
                    height = (int)(pointSize);
                }

                RectangleF offsetRect = new RectangleF((xFactor - 1.0f) * width, (1.0f - yFactor) * height,
                    (float)width, (float)(-height));
                rect = rect.CombineL(new RECTANGLE(offsetRect));
            }
            return rect;
        }
        /// <summary>
        /// The result is the union over all symbols, starting from an empty rectangle at the
        /// origin, so it always includes the draw point itself.
        /// </summary>
        private RECTANGLE GetMaxDrawOffset_Symbols(Transformation transf, IProjection proj, Point refPoint)
        {
            _owner.ReadLock();
            RECTANGLE rect = new RECTANGLE(0, 0, 0, 0);
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription symDesc = _symbols[i];
                float pointSize = symDesc.Size;
                if (symDesc.Fixation == SizeFixationType.Geo)
                {
                    pointSize *= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
                    if (pointSize < symDesc.MinSize)
                        pointSize = symDesc.MinSize;
                    if (pointSize > symDesc.MaxSize)
                        pointSize = symDesc.MaxSize;
                }
                if (pointSize >= 2f)
                {
                    PointF symbolSpot = symDesc.HotSpot;

                    if (symDesc.OriginalBoundsValid == false)
                    {
                        ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                        _symbols[i] = symDesc;
                    }
                    RectangleF sizeRect = symDesc.OriginalBounds;
                    int width = (int)sizeRect.Width;
                    int height = (int)sizeRect.Height;

                    float xFactor = symbolSpot.X / 100f;
                    float yFactor = symbolSpot.Y / 100f;
                    // GetGdiPlusSymbol() adjust height and width (GdiPlusSymbol.cs)
                    if (width > height)
                    {
                        height = (int)(height * pointSize / width);
                        width = (int)(pointSize);
                    }
                    else
                    {
                        width = (int)(width * pointSize / height);
                        height = (int)(pointSize);
                    }

                    RectangleF offsetRect = new RectangleF((xFactor - 1.0f) * width, (1.0f - yFactor) * height,
                        (float)width, (float)(-height));
                    rect = rect.CombineL(new RECTANGLE(offsetRect));
                }
            }
            return rect;
        }

        /// <summary>
        /// Returns the maximum offset from a draw point <b>in drawing units</b> that this renderer
        /// will use when drawing elements at that point. 
        /// </summary>
        /// <param name="skinItem">The used skin.</param>
        /// <param name="transf">The transformation of the skin item.</param>
        /// <param name="proj">The projection of the skin item.</param>
        /// <param name="refPoint">The skin item's central point.</param>
        /// <returns>The maximum offset in drawing units.</returns>
        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
        {
            // The skin item is not used; only the transformation decides the sizes.
            return GetMaxDrawOffset_Symbols(transf, proj, refPoint);
        }

        /// <summary>
        /// Returns the project member this renderer is registered with.
        /// </summary>
        public IProjectMember Owner
        {
            get { return (IProjectMember)_owner; }
        }

        /// <summary>
        /// Returns the associated MapLayer or null if assigned directly to a layer.
        /// </summary>
        public IMapLayer MapLayer
        {
            get { return _mapLayer; }
        }
        #region IBackendRenderer implementation

        /// <summary>
        /// Optionally returns the referenced layer if there is one. Optional because most
        /// renderers do <b>not</b> reference layers.
        /// </summary>
        public virtual ILayer ReferencedLayer
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the size of the data that will be passed by the next call
        /// to SaveData.
        /// </summary>
        /// <returns>The size of the data.</returns>
        public virtual int GetDataSize(object exportHints)
        {
            // Only the draw-objects flag is counted here; derived classes add their own data.
            return sizeof(bool);
        }

        /// <summary>
        /// Save level 1 and level 2 data.
        /// </summary>
        /// <param name="bw">The writer to write the data to.</param>
        /// <param name="saveBlocks">Indicates whether to directly save the legend block.</param>
        /// <param name="exportHints">Additional data used during export only to find patterns that differ from exported pattern.</param>
        public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
        {
            // Save type info
            bw.Write(Type);

            // Save data size.
            bw.Write(GetDataSize(exportHints));

            // Save draw objects flag
            bw.Write(_drawObjects);

            // Save data
            this.SaveData(bw, saveBlocks, exportHints);
        }

        #endregion

        #region IUndoSubject implementation

        /// <summary>
        /// Determines for a given memento the changes in the reference counts of
        /// referenced data blocks.
        /// </summary>
        /// <param name="memento">The memento to check the changes for.</param>
        /// <param name="changes">A dictionary to add the read/write changes to. A positive value
        /// stands for a change for writing and a negative value for a read-only change.</param>
        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
            //nothing
        }

        // The renderer keeps no blocks of raw undo data.
        public virtual long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Exports the underlying resources to another stream (for ProjectTransfer).
        /// </summary>
        /// <param name="destination">The destination to export the resources to.</param>
        /// <param name="exportedKeyTable">A dictionary remembering which resources have been exported already.</param>
        /// <param name="exportHints">Additional data used during export only to find patterns that differ from exported pattern.</param>
        /// <param name="exportedMembers">A list the dependent project members should be added to (may be null).</param>
        public virtual void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable,
            out object exportHints, List<IProjectMember> exportedMembers)
        {
            exportHints = null;
            if (destination == null)
                return;

            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription symDesc = _symbols[i];
                // The symbol must be bound before its key is read; the bound copy is kept in the
                // list.
                if (symDesc.IsBound == false)
                {
                    _owner.Project.BindSymbol(ref symDesc);
                    _symbols[i] = symDesc;
                }

                // exportedKeyTable is shared across calls, so a resource used by several renderers
                // is written only once.
                if (!exportedKeyTable.ContainsKey(symDesc.SymbolKey))
                {
                    ((Project)_owner.Project).ExportResource(symDesc.SymbolKey, destination);
                    exportedKeyTable[symDesc.SymbolKey] = null;

                    if (exportedMembers != null)
                        exportedMembers.Add((IProjectMember)_owner.Project.GetResource(symDesc.SymbolKey));
                }
            }
        }

        public virtual void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
        { }


        /// <summary>
        /// Duplicates referenced (virtual) M-HM5 blocks of a copied renderer
        /// so that they are own blocks in *THIS* renderer.
        /// </summary>
        /// <param name="copiedRenderer">The renderer to copy block from.</param>
        /// <param name="objectOrder">The object order for which the renderers are copied.</param>
        /// <param name="exportHints"></param>
        public virtual void DuplicateBlocks(IBackendRenderer copiedRenderer,
            IList<ImportObjectDescription> objectOrder, object exportHints)
        { }

        /// <summary>
        /// Retrieves the offset within the project file to write the actual symbol pattern to.
        /// </summary>
        public long WriteBackInternalOffset
        {
            get { return _writeBackInternalOffset; }
            set { _writeBackInternalOffset = value; }
        }

        /// <summary>
        /// Simply disposes this instance.
        /// </summary>
        public virtual void Revert()
        {
            Dispose();
        }
        /// <summary>
        /// Always returns true;
        /// </summary>
        /// <param name="unsortedObjectIndex"></param>
        /// <returns></returns>
        public virtual bool AllowLabel(int unsortedObjectIndex)
        {
            return true;
        }

        public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
        {
            if (lpt != LabelPositionType.Aligned)
            {
                alignment = ContentAlignment.MiddleCenter;
                Point p = new Point();
                PointF theEnd = tf.ApplyForward(proj.Project(labelPoint));
                p.X = (int)Math.Round(theEnd.X);
                p.Y = (int)Math.Round(theEnd.Y);
                return p;
            }

            Point geoPoint;
            if (_layer.Type == LayerType.Object)
                geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedObjectIndex);
            else
                geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(unsortedObjectIndex);
            int symIdx = this.GetSymbolIndex(unsortedObjectIndex);
            // transform point
            PointF end = tf.ApplyForward(proj.Project(geoPoint));
            // Without a symbol, the transformed point is returned with no symbol offset applied.
            if (symIdx < 0)
                return new Point((int)Math.Round(end.X), (int)Math.Round(end.Y));

            RECTANGLE offset;
            // Indices past the list use the default symbol's extent.
            if (symIdx >= _symbols.Count)
            {
                SymbolDescription defaultSym = SymbolDescription.CreateDefault();
                offset = this.GetMaxDrawOffset_Symbol(ref defaultSym, tf, proj, geoPoint);
            }
            else
            {
                SymbolDescription symDesc = _symbols[symIdx];
                if (symDesc.OriginalBoundsValid == false)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[symIdx] = symDesc;
                }
                offset = this.GetMaxDrawOffset_Symbol(ref symDesc, tf, proj, geoPoint);
            }

            geoPoint.X = (int)Math.Round(end.X);
            geoPoint.Y = (int)Math.Round(end.Y);

            // A label below, above or beside the anchor is moved past the symbol's edge on that
            // side, so it does not cover the symbol.
            if (alignment == ContentAlignment.BottomCenter ||
                alignment == ContentAlignment.BottomLeft ||
                alignment == ContentAlignment.BottomRight)
                geoPoint.Y = geoPoint.Y - offset.Top;

            if (alignment == ContentAlignment.TopCenter ||
                alignment == ContentAlignment.TopLeft ||
                alignment == ContentAlignment.TopRight)
                geoPoint.Y = geoPoint.Y - offset.Bottom;

            if (alignment == ContentAlignment.BottomLeft ||
                alignment == ContentAlignment.MiddleLeft ||
                alignment == ContentAlignment.TopLeft)
                geoPoint.X = geoPoint.X - offset.Right;

            if (alignment == ContentAlignment.BottomRight ||
                alignment == ContentAlignment.MiddleRight ||
                alignment == ContentAlignment.TopRight)
                geoPoint.X = geoPoint.X - offset.Left;

            return geoPoint;
        }

        public virtual void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
        {
            if (_symbols != null)
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolDescription sym = _symbols[i];
                    if (symbolsAreLayout)
                    {
                        if (sym.Fixation != SizeFixationType.Layout)
                        {
                            // The memento is saved before each change so that undo can restore the
                            // old size and fixation. Saving it again for later symbols in the same
                            // transaction is expected.
                            ta.SaveObjectMemento(this);
                            // When switching to layout units the size is converted once, so the
                            // symbol keeps the same extent on the map.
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
                            // The clamp range is widened to include the current size, so switching
                            // to Dependent does not change how big the symbol is drawn right away.
                            sym.MinSize = Math.Min(sym.MinSize, sym.Size);
                            sym.MaxSize = Math.Max(sym.MaxSize, sym.Size);
                            sym.Size = (float)_mapLayer.Map.LayoutToGeo(sym.Size);
                            sym.Fixation = SizeFixationType.Geo;
                            _symbols[i] = sym;
                        }
                    }
                }
        }

        public virtual void Dispose()
        {
            // After this, methods that use _symbols cannot be called. AdjustFixation is the only
            // one that checks for null.
            _symbols = null;
            _disposed = true;
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Handles a potential legend update.
        /// </summary>
        /// <param name="ta">The transaction causing the property changes.</param>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="type">The event type.</param>
        /// <param name="postEvent">Whether the event is already applied.</param>
        /// <param name="args">Some parameters passed with the message.</param>
        protected void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender,
            EventHub.EventType type, bool postEvent, object[] args)
        {
            // The legend is updated only after the change has been applied, never for pre-events.
            if (postEvent)
                this.LegendUpdate();
        }

        #region Legend properties
        public virtual bool AdjustLegendAutomatically
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public virtual bool ShowLegendObjectCount
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }
        public virtual string LegendTitle
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }
        public virtual string LegendSubtitle
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }
        public virtual int LegendColumns
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }
        #endregion
        protected RectF GetSymbolRectangle_UnsortedIndex(int unsortedIndex, IMapItem skinItem)
        {
            ((Layout)_mapLayer.Map.Layout).ReadLock();
            Point geoPoint;
            if (_layer.Type == LayerType.Object)
                geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
            else
                geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(unsortedIndex);

            IMap map = skinItem.Map;
            Transformation transf = map.Transformation;
            IProjection proj = map.Projection;
            Point refPoint = map.CentralPoint;

            PointF drawPoint = transf.ApplyForward(proj.Project(geoPoint));

            int symIdx = GetSymbolIndex(unsortedIndex);
            if (symIdx < 0)
                return new RectF(drawPoint.X, drawPoint.Y, drawPoint.X, drawPoint.Y);

            SymbolDescription symDesc;
            if (symIdx >= _symbols.Count)
                symDesc = SymbolDescription.CreateDefault();
            else
            {
                symDesc = _symbols[symIdx];
                if (symDesc.OriginalBoundsValid == false)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[symIdx] = symDesc;
                }
            }

            // The default symbol is used for indices past the list, matching GetAnchorPoint.
            RECTANGLE offset = this.GetMaxDrawOffset_Symbol(ref symDesc, transf, proj, refPoint);
            return new RectF(drawPoint.X - offset.Right, drawPoint.Y - offset.Bottom,
                    drawPoint.X - offset.Left, drawPoint.Y - offset.Top);

        }
        protected int GetKeyAt(Point layoutPoint, IMapItem skinItem)
        {
            ((Layout)_mapLayer.Map.Layout).ReadLock();
            _layer.ReadLock();
            Map map = skinItem.Map as Map;
            Transformation transf = map.Transformation;
            IProjection proj = map.Projection;
            Point refPoint = map.CentralPoint;

            // The search area is the click point grown by the largest symbol extent, so only
            // objects whose symbol could reach the point are tested exactly.
            RectF drawArea = new RectF(this.GetMaxDrawOffset(skinItem, transf, proj, refPoint));
            drawArea.Left += layoutPoint.X;
            drawArea.Right += layoutPoint.X;
            drawArea.Top += layoutPoint.Y;
            drawArea.Bottom += layoutPoint.Y;

            RECTANGLE[] maxOffsets = new RECTANGLE[_symbols.Count];
            for (int i = 0; i < maxOffsets.Length; i++)
            {
                SymbolDescription symDesc = _symbols[i];
                if (symDesc.OriginalBoundsValid == false)
                {
                    ((Project)_owner.Project).LoadSymbolBounds(ref symDesc);
                    _symbols[i] = symDesc;
                }
                maxOffsets[i] = this.GetMaxDrawOffset_Symbol(ref symDesc, transf, proj, refPoint);
            }

            proj.Unproject(transf.ApplyBackward(drawArea, true));

            // Objects are searched from the last to the first, so of several overlapping symbols
            // the one drawn last, on top, wins.
            for (int i = this._layer.PhysicalObjectCount_Impl - 1; i >= 0; i--)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (!_mapLayer.IsObjectVisible_Impl(i))
                    continue;

                Point geoPoint;
                if (_layer.Type == LayerType.Object)
                    geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                else
                    geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
                PointF drawPoint = transf.ApplyForward(proj.Project(geoPoint));
                if (!drawArea.ContainsL(drawPoint))
                    continue;

                int symIdx = GetSymbolIndex(i);
                if (symIdx < 0)
                    continue;

                RectF bounds = new RectF(-maxOffsets[symIdx].Right, -maxOffsets[symIdx].Bottom,
                                        -maxOffsets[symIdx].Left, -maxOffsets[symIdx].Top);
                // transform bounds
                PointF translate = transf.ApplyForward(proj.Project(geoPoint));
                bounds.Left += translate.X;
                bounds.Right += translate.X;
                bounds.Top += translate.Y;
                bounds.Bottom += translate.Y;

                // The exact test uses the symbol's own box, not the largest one.
                if (!bounds.IsPointInsideL(layoutPoint))
                    continue;

                return _layer.UnsortedIndexToKey_Impl(i);
            }
            // -1 means no visible symbol covers the point.
            return -1;
        }
        public bool SupportsRectangle
        {
            get { return true; }
        }

        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
        {
            return GetSymbolRectangle_UnsortedIndex(objectIndex, skinItem);
        }
        public virtual void GetUsedResources(Dictionary<string, bool> usedResources)
        {
            for (int i = 0; i < _symbols.Count; i++)
            {
                SymbolDescription symDesc = _symbols[i];
                if (symDesc.IsBound == false)
                {
                    _owner.Project.BindSymbol(ref symDesc);
                    _symbols[i] = symDesc;
                }

                // Symbols are bound before their keys are recorded, and the bound copy is kept in
                // the list.
                usedResources[symDesc.SymbolKey] = true;
            }

            this.UpdateChildAttributes();
        }
        public virtual bool UsesIndividualPens
        {
            get
            {
                // Symbol layers that draw their objects need the object pens for every layer type
                // except Object.
                if (_drawObjects && (_layer.Type != LayerType.Object))
                    return true;

                return false;
            }
        }
        public virtual bool UsesIndividualBrushes
        {
            get
            {
                // Brushes are needed only when area objects are drawn filled, matching the opaque
                // branch in Draw.
                if (_layer.Type == LayerType.Area && _drawObjects && _drawTransparent == false)
                    return true;

                return false;
            }
        }
        public virtual bool UsesIndividualSymbols
        {
            get
            {
                return false;
            }
        }

        public System.Drawing.Point UnprojectLabelPoint(int unsortedIndex, System.Drawing.Point labelPoint, SymeLor.GeoMarketing.Interfaces.IProjection projection, SymeLor.GeoMarketing.Shared.Transformation transformation)
        {
            bool dummy;
            return Map.LayoutToGeo(projection, transformation, labelPoint, out dummy);
        }

        #region IRegisterAttributes implementation
        public bool SupportsAttributeQuery { get { return false; } }
        #endregion

        #region IResourceUser Members

        public virtual void UpdateReferences()
        {
        }
        #endregion
        public virtual ushort GetMinimumVersion(bool keepLow)
        {
            ushort result = 256;
            // Drawing filled area objects raises the minimum file version to the higher value.
            if (!_drawTransparent)
                result = Math.Max(result, (ushort)3584);
            return result;
        }
        public virtual void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
            // Nothing to do here.
        }
    }
    #endregion
}
