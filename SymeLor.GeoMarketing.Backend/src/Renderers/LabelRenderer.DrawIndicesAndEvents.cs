using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region LabelRenderer.IRenderer members

        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, 
            DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, 
            bool visible)
        {
            if (!visible) return;
            MapLayerOverlapData mlod = new MapLayerOverlapData();

            IProjection proj = drawManager.Projection;
            Transformation transf = drawManager.Transformation;

            // get overlap data for local tiles of clip rect
            foreach (RECTANGLE rect in DrawCache.GetOverlapTiles(proj, transf, 
                drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip()).ToRectF()))
            {
                BoundingBox bb = drawManager.Projection.Unproject(
                    drawManager.Transformation.ApplyBackward((RectF)rect, true));
                MapLayerOverlapData md = GetLocalOverlapData(drawManager,
                    (MapItem)drawManager.SkinItem, bb, rect, null);
                mlod.Merge(md);
            }

            DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, mlod);
        }

        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, MapLayerOverlapData mlod)
        {
            // Both read locks are taken here, and nothing in this method releases them, including
            // the early returns.
            _owner.ReadLock();
            _layer.ReadLock();

            // first realloc if necessary
            TestRealloc(false);

            // build the list of columns used for the string
            List<Column> columns = GetUsedColumns();
            // Without any label columns there is no text to draw, so the method returns before
            // fonts are set up.
            if (columns.Count == 0)
                return;

            IProjection proj = drawManager.Projection;
            Transformation transf = drawManager.Transformation;
            LayoutDisplayContext ldc = drawManager.LDC;
            IMapItem skinItem = drawManager.SkinItem;

            // find out if we are zooming in. to get the right size for the flexible fonts.
            float currentScale = (float)Map.CalcScale(drawManager.Projection,
                drawManager.Transformation, drawManager.ReferencePoint,
                skinItem, _mapLayer);

            // get the font information
            // depending on the scale the fonts might be a variable array, so we unfortunately have to re-set the 
            // fonts every time we re-draw even a single label.
            IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, currentScale);
            int allsizes = 0;
            if (fonts.Count > 0 && fonts[0].Length > 0)
            {
                // The font table is sized from the fonts read before the default fallback runs.
                // When that fallback replaces an empty list, the table is sized again below
                // before SetupFont is called for the default fonts.
                drawManager.InitFonts(fonts.Count * fonts[0].Length);
            }
            else
            {
                drawManager.InitFonts(0);
            }
            // old label atlases do not have font information, so we apply default parameters here
            if (fonts.Count == 0 || fonts[0] == null || fonts[0].Length == 0)
            {

                // When no font information is present, default fonts are installed and then read
                // again, so that the loop below always works on a non-empty list.
                SetDefaultFontArray();
                fonts = GetFonts((MapItem)skinItem, currentScale);
                if (fonts.Count > 0 && fonts[0].Length > 0)
                {
                    drawManager.InitFonts(fonts.Count * fonts[0].Length);
                }
            }
            for (int i = 0; i < fonts.Count; i++)
            {
                FontDescription[] nf = new FontDescription[fonts[i].Length];
                for (int j = 0; j < nf.Length; j++)
                {
                    nf[j] = fonts[i][j];
                }
                for (int j = 0; j < nf.Length; j++)
                {
                    int sz = (int)Math.Ceiling(nf[j].Size);
                    if (nf[j].Fixation == SizeFixationType.Geo) // font fixed implies "mercator fixed"
                    {
                        // A Fix font's size is scaled by the larger of the two axis scale factors
                        // and then treated like a layout size, so it grows and shrinks with the
                        // map. Example: size 10 with scale factors 1.5 and 2.0 gives ceil(2.0 *
                        // 10) = 20 before the pixel conversion.
                        sz = (int)Math.Ceiling(Math.Max(transf.XScaleFactor, transf.YScaleFactor) * sz);
                    }
                    if (nf[j].Fixation == SizeFixationType.Layout 
                        || nf[j].Fixation == SizeFixationType.Geo)
                    {
                        // convert to clip box pixel
                        Size rc = new Size(sz, sz);
                        rc = ldc.FromLayoutToClipBoxPixel(rc);
                        sz = Math.Max(rc.Width, rc.Height);
                    }
                    // allsizes is the largest font size in clip box pixels over every font of
                    // every set. It is used further down as the step size of the per-label
                    // distance box, so it must be known before any label is drawn.
                    allsizes = Math.Max(allsizes, sz);
                    // Fonts are stored in a flat table with the index set * row length + entry,
                    // where the row length is taken from fonts[0]. This only addresses every font
                    // correctly when all sets have the same length as the first one. Example: with
                    // rows of 3, font [2][1] goes to slot 7.
                    drawManager.SetupFont(i * fonts[0].Length + j, nf[j]);
                }
            }
            
            // ensure that mlod has been initialized
            if( mlod == null )
            {
                mlod = new MapLayerOverlapData();

                // get overlap data for local tiles of clip rect
                foreach (RECTANGLE rect in DrawCache.GetOverlapTiles(proj, transf,
                    drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip()).ToRectF()))
                {
                    BoundingBox bb = drawManager.Projection.Unproject(
                        drawManager.Transformation.ApplyBackward((RectF)rect, true));
                    MapLayerOverlapData md = GetLocalOverlapData(drawManager,
                        (MapItem)drawManager.SkinItem, bb, rect, null);
                    mlod.Merge(md);
                }
            }

            RGX_LabelRendererRecord record = new RGX_LabelRendererRecord();

            var data = Backend.CacheManager;

            // The host renderer supplies anchor points and decides through AllowLabel whether a
            // label may be shown. A map-layer renderer uses the map layer's active renderer, while
            // a layer-level copy uses the layer's default renderer.
            IBackendRenderer hostRenderer = null;
            if (_mapLayer != null)
            {
                hostRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
            }
            else
            {
                hostRenderer = (IBackendRenderer)_layer.DefaultRenderer;
            }

            RECTANGLE clip = drawManager.GetInternalLayoutClip();
            RECTANGLE clipPixel = ldc.FromLayoutToClipBoxPixel(clip);

            // define rect used to compare calculated label anchor points against
            RECTANGLE rectCpx = new RECTANGLE(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue);

            // only locally draw labels, in case a real clip map rect was given
            // therefore negative values for EffectiveMapRectangle are allowed here
            // (they occur with _mouse_ effects for example)

            if (_mapLayer != null)
            {
                RECTANGLE emrL = drawManager.EffectiveMapRectangle;
                RECTANGLE emrCpb = ldc.FromLayoutToClipBoxPixel(emrL);

                // The comparison rectangle is the effective map rectangle in clip box pixels,
                // widened by its own width and height on each side. Anchor points up to one map
                // size outside the view are kept, so labels that stick into the view from outside
                // are still drawn. Example: left 100 and width 400 gives a left edge of -300.
                rectCpx.Left = emrCpb.Left - emrCpb.AbsWidth;
                rectCpx.Right = emrCpb.Right + emrCpb.AbsWidth;
                rectCpx.Top = emrCpb.Top - emrCpb.AbsHeight;
                rectCpx.Bottom = emrCpb.Bottom + emrCpb.AbsHeight;
            }

            if (mlod != null && mlod.DrawnIndices != null)
            {
                foreach (int idx in mlod.DrawnIndices)
                {
                    // determine drawing position and check if in clip map rect

                    if (IsObjectVisible(idx))
                    {
                        // The object is cleared before the cancel check, and a cancelled draw
                        // returns straight away, leaving the rest of the indices undrawn.
                        drawManager.ClearObject(dmBuffer);
                        if (drawManager.Cancelled)
                        {
                            return;
                        }

                        record = ReadLRR(idx, false);

                        // Labels placed by SkinRender, labels without the Visible flag, and labels
                        // the host renderer refuses are all left out of this pass.
                        if (record.LabelPositionType !=
                           (byte)LabelPositionType.OnLine &&
                            (record.Visibility & (byte)LabelVisibility.OverlapControl) != 0 &&
                            hostRenderer.AllowLabel(idx))
                        {
                            Point position =
                                _layer.GetGeoObjectCentroid_Unsorted_Impl(idx);
                            int posEnc, midEnc;
                            bool skipLabel;

                            Point drawPosition;
                            Point midPosition;
                            ContentAlignment outerAlignment;

                            if (record.LabelPositionType ==
                                (byte)LabelPositionType.Aligned)
                            {
                                outerAlignment =
                                    Tools.FromByteCode(record.OuterAlignment);

                                drawPosition = hostRenderer.GetAnchorPoint(
                                    idx, LabelPositionType.Aligned, position,
                                    ref outerAlignment, drawManager.SkinItem, proj,
                                    transf, drawManager.ReferencePoint);

                                // For centre-based labels the draw point and the middle point are
                                // the same pixel.
                                drawPosition = midPosition = ldc.FromLayoutToClipBoxPixel(drawPosition);

                                if (!rectCpx.IsPointInsideP(drawPosition))
                                {
                                    continue;
                                }
                            }
                            else if (record.LabelPositionType ==
                                (byte)LabelPositionType.Free)
                            {
                                outerAlignment =
                                    ContentAlignment.MiddleCenter;

                                drawPosition = hostRenderer.GetAnchorPoint(
                                    idx, LabelPositionType.Free,
                                    AddPoint(record.LabelAnchorPoint, position),
                                    ref outerAlignment, drawManager.SkinItem,
                                    proj, transf, drawManager.ReferencePoint);

                                drawPosition = midPosition = ldc.FromLayoutToClipBoxPixel(drawPosition);

                                if (!rectCpx.IsPointInsideP(drawPosition))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // test for label around anchor point
                                outerAlignment =
                                    ContentAlignment.MiddleCenter;

                                drawPosition = hostRenderer.GetAnchorPoint(
                                    idx, LabelPositionType.Free,
                                    AddPoint(record.LabelAnchorPoint, position),
                                    ref outerAlignment, drawManager.SkinItem,
                                    proj, transf, drawManager.ReferencePoint);

                                // With an anchor line the label can lie away from its object, so
                                // the test box spans both the label point and the object's own
                                // anchor point. The label is only skipped when that whole box lies
                                // outside the view.
                                drawPosition = ldc.FromLayoutToClipBoxPixel(drawPosition);

                                midPosition = ldc.FromLayoutToClipBoxPixel(hostRenderer.GetAnchorPoint(
                                    idx, LabelPositionType.Free,
                                    position, ref outerAlignment, drawManager.SkinItem,
                                    proj, transf, drawManager.ReferencePoint));

                                RECTANGLE testrc = new RECTANGLE(
                                    drawPosition.X,
                                    drawPosition.Y,
                                    drawPosition.X,
                                    drawPosition.Y);

                                testrc = testrc.AddP(midPosition);

                                if (!rectCpx.OverlapsP(testrc))
                                {
                                    continue;
                                }
                            }

                            string[] labelText =
                                GetLabelText(columns, idx, out posEnc,
                                out midEnc, out skipLabel);
                            if (!skipLabel)
                            {
                                // The label's reach is the position and middle encodings together,
                                // measured in units of the largest font size. Example: posEnc 2,
                                // midEnc 1 and allsizes 12 give a square reaching 36 px from the
                                // draw position in every direction.
                                int distance = posEnc + midEnc;
                                RECTANGLE rcDistance = new RECTANGLE();
                                rcDistance.Left =
                                    drawPosition.X - allsizes * distance;
                                rcDistance.Right =
                                    drawPosition.X + allsizes * distance;
                                rcDistance.Top =
                                    drawPosition.Y - allsizes * distance;
                                rcDistance.Bottom =
                                    drawPosition.Y + allsizes * distance;

                                // Only labels whose reach touches the pixel clip box are drawn.
                                // This test is separate from the anchor test above, which uses the
                                // widened map rectangle.
                                if (rcDistance.OverlapsP(clipPixel))
                                {

                                    // mapping can be filled from more than one drawing pass at
                                    // once. Reading Count and adding the entry under one lock ties
                                    // idx2 to the exact slot where idx was stored.
                                    ThreadSync.Enter(mapping);
                                    int idx2 = 0;
                                    try
                                    {
                                        idx2 = mapping.Count;
                                        mapping.Add(idx);
                                    }
                                    finally
                                    {
                                        ThreadSync.Exit(mapping);
                                    }

                                    // idx2, the slot in mapping, is passed as the drawn object's
                                    // index, so drawn text can later be traced back to its layer
                                    // object. The font row length lets the draw manager resolve
                                    // FontIndex within the flat font table.
                                    drawManager.DrawFormattedTextIndexAtPixelPoint(
                                        drawPosition, record.Angle, labelText,
                                        outerAlignment, record.FontIndex, idx2,
                                        fonts[0].Length);
                                }
                            }
                        }
                    }
                }
            }
        }


        internal bool TestForStreetLabels(MapItem skinItem, float currentScale)
        {
            if (_layer.Type != LayerType.Polygon)
                return false;

            if (!_layer.Metadata.ContainsKey("LayerDomain"))
                return false;

            if (_noAutoOverlap)
                return false;

            // Street labels are only assumed for polygon layers whose metadata LayerDomain equals
            // STRS, and only when automatic overlap is not switched off.
            return _layer.Metadata["LayerDomain"].Equals(
                LayerDomain.STRS.ToString());
        }


        public void ForEachObjectInsideRegion(BoundingBox geoBox, 
            DrawManager drawManager, DrawManagerBuffer dmBuffer,
            int safeGeoDistance, GraphicObjectAction action,
            bool testInvisibleObjects)
        {
            throw new NotSupportedException();
        }

        public long WriteBackInternalOffset
        {
            get { return _writeBackInternalOffset; }
            set { _writeBackInternalOffset = value; }
        }

        /// <summary>
        /// Revert hands the stored block back to the project's revert for this owner key, then
        /// disposes this object. Destroy frees the block instead.
        /// </summary>
        public void Revert()
        {
            if (_dataOffset >= 0) {
                _owner.Project.Revert(_dataOffset, _owner.Key);
            }
            Dispose();
        }

        public IProjectMember Owner
        {
            get
            {
                return _owner;
            }
        }

        #endregion

        #region Events handling
        
        /// <summary>
        /// Redraw events come from the layer for geometry, centroid and object changes, and from
        /// the map layer for visibility and anchor changes. This requires a non-null _mapLayer,
        /// because it is dereferenced without a check.
        /// </summary>
        private void RegisterEvents() {

            EventHub.Register(new EventHub.Listener(HandleEvents), _layer,
              EventHub.EventType.GeometryChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _layer,
              EventHub.EventType.CentroidChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _layer,
                EventHub.EventType.ObjectsChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer,
                EventHub.EventType.ObjectVisibilityChanged);
            EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer,
                EventHub.EventType.AnchorsChanged);
            EventHub.Register(new EventHub.Listener(HandleActiveRendererChanged), _mapLayer,
                EventHub.EventType.ActiveRendererChanged);

            IBackendRenderer hostActiveRenderer =
                _mapLayer.ActiveRenderer as IBackendRenderer;
            IBackendRenderer hostRenderer =
                _mapLayer.GetIndividualRenderer();

            EventHub.Register(new EventHub.Listener(HandleEvents), 
                hostActiveRenderer, EventHub.EventType.SymbolRedrawn);
            // The individual renderer is registered separately only when it is a different object
            // from the active one, so the same SymbolRedrawn event is not handled twice.
            if (hostRenderer != hostActiveRenderer)
            {
                EventHub.Register(new EventHub.Listener(HandleEvents),
                    hostRenderer, EventHub.EventType.SymbolRedrawn);
            }

            // Listening to this renderer's own events is how LabelColumnsChanged reaches
            // HandleEvents and the column listeners are swapped.
            EventHub.Register(new EventHub.Listener(HandleEvents), this);
            RegisterColumnEvents();
        }

        private void RegisterColumnEvents()
        {
            foreach (int i in _columns)
            {
                Column column = _layer.GetColumnByID(i) as Column;
                if (column != null)
                {
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.DataChanged);
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.PrefixChanged);
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.SuffixChanged);
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.DecimalsChanged);
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.SeparatorChanged);
                }
            }
        }

        private void DeregisterEvents()
        {
            // All listeners are removed in one call, so this also covers column listeners added
            // later.
            EventHub.DeregisterAllForListener(this);
        }

        private void DeregisterColumnEvents()
        {
            foreach (int i in _columns)
            {
                Column column = _layer.GetColumnByID(i) as Column;
                if (column != null)
                {
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.DataChanged);
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.PrefixChanged);
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.SuffixChanged);
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.DecimalsChanged);
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        column, EventHub.EventType.SeparatorChanged);
                }
            }
        }

        private void HandleActiveRendererChanged(Transaction ta,
            IEventSource sender, EventHub.EventType type,
            bool postEvent, object[] args)
        {
            // Only listen to the redraw events coming from the
            // active renderer or indivudal renderer (using only an individual
            // matching renderer otherwise will cause duplicate redraws in
            // MapLayer on the same events).

            IBackendRenderer hostActiveRenderer =
                _mapLayer.ActiveRenderer as IBackendRenderer;
            IBackendRenderer hostRenderer =
                _mapLayer.GetIndividualRenderer();

            // The listeners for the old renderers are removed in the event's pre phase and added
            // for the new ones in its post phase. The active renderer read at each point is
            // therefore the one that is current in that phase.
            if (postEvent == true)
            {
                EventHub.Register(new EventHub.Listener(HandleEvents),
                    hostActiveRenderer, EventHub.EventType.SymbolRedrawn);
                if (hostRenderer != hostActiveRenderer)
                {
                    EventHub.Register(new EventHub.Listener(HandleEvents),
                        hostRenderer, EventHub.EventType.SymbolRedrawn);
                }
            }
            else
            {
                EventHub.Deregister(new EventHub.Listener(HandleEvents),
                    hostActiveRenderer, EventHub.EventType.SymbolRedrawn);
                if (hostRenderer != hostActiveRenderer)
                {
                    EventHub.Deregister(new EventHub.Listener(HandleEvents),
                        hostRenderer, EventHub.EventType.SymbolRedrawn);
                }
            }
        }

        private void HandleEvents(
            Transaction ta, IEventSource sender, 
            EventHub.EventType type, bool postEvent, object[] args)
        {
            // careful with order of changes in LabelRenderer when modifying:
            // register functions refer to dependent symbol renderer which
            // might already have assumed different layer label columns
            if (type == EventHub.EventType.LabelColumnsChanged && sender == this)
            {
                // Column listeners are removed before the column list changes and added again
                // afterwards. Each pass therefore sees the column list that matches its phase.
                if (postEvent)
                    RegisterColumnEvents();
                else
                    DeregisterColumnEvents();
            }

            // Events are ignored unless this is the current label renderer of a map layer that
            // still exists and is visible at the map's present scale.
            if (_mapLayer == null || _mapLayer.Deleted ||
                 !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) ||
                _mapLayer.LabelRenderer != this)
                return;

            RedrawOnEvent(type, args);
        }

        public void RedrawOnEvent(EventHub.EventType eventType, object[] args)
        {
            Transaction ta = Backend.CurrentTransaction;
            if (ta == null)
            {
                // Outside a transaction the whole layer is marked for redraw. The infinite
                // rectangle stands for everything, with its top at +inf and its bottom at -inf.
                _mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity,
                        float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity),
                        true);
                return;
            }

            // If the parent group was marked as globally dependent by means of
            // the 'SetGlobalRedrawSkinItem' user function, skip all redraw
            // calculation (already) in the event handler in order to improve
            // performance for large tables.
            // Compare BackendActionExecutor.sdit_changed.
            if (ta.RedrawsGlobally(this))
                return;

            // prepare to redraw whole map layer if these conditions are met
            if (_overlapControl || ((_minimumLabelDistance != 0) && (!_noAutoOverlap)) ||
                args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange)
                || ta == null)
            {
                ta.HandleLabelRedraw(this,
                    new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity));
                // A global overlap change also closes the label redraw at once.
                if (eventType == EventHub.EventType.GlobalOverlapChanged)
                {
                    ta.FinishLabelRedraw();
                }
                return;
            }

            EventHub.ObjectRange objectRange = (EventHub.ObjectRange)args[0];

            this.TestRealloc(false);
            // build list of unsorted visible indices first
            List<int> visibleIndices = new List<int>();
            foreach (int unsortedIndex in objectRange.UnsortedIndices(_layer))
            {
                if (_mapLayer.IsObjectVisible_Impl(unsortedIndex) == true)
                {
                    visibleIndices.Add(unsortedIndex);

                    // Continue here to avoid a performance overhead in case
                    // of large object ranges (like in all overview maps).
                    // Previously we started to include the objects that were
                    // invisible in the label redraw rectangle if there were
                    // 50 visible objects or more and used that in order to
                    // calculate the actual label redraw rectangle. Even though
                    // it was fast when using the SortIndex2UnsortedIndex()
                    // function, this caused delays in case of larger object
                    // ranges because of flushing pending events in the main
                    // thread (when using Subnavigator for example).
                    if (visibleIndices.Count >= 50)
                    {
                        ta.HandleLabelRedraw(this,
                            new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity));
                        if (eventType == EventHub.EventType.GlobalOverlapChanged)
                        {
                            ta.FinishLabelRedraw();
                        }

                        return;
                    }
                }
            }

            // build overlap data structure
            IProjection proj = _mapLayer.Map.Projection;
            Transformation transf = _mapLayer.Map.Transformation;
            Point refPoint = _mapLayer.Map.CentralPoint;

            // build the list of columns used for the string
            List<Column> columns = GetUsedColumns();

            RECTANGLE maxDrawOffset = GetMaxDrawOffset(_mapLayer, transf,
                proj, refPoint);
            
            foreach (int idx in visibleIndices)
            {
                // determine drawing position and check if in clip map rect
                RGX_LabelRendererRecord record = ReadLRR(idx, false);

                // only symbol renderer redraw is interesting if positioning type
                // is center based
                if (eventType == EventHub.EventType.SymbolRedrawn 
                    && record.LabelPositionType != (byte)LabelPositionType.Aligned)
                {
                    continue;
                }
                if (record.Visibility != (byte)LabelVisibility.Invisible)
                {
                    // catch column events producing letter count
                    // dependent redraw rectangle -> handle event
                    // like all columns changed
                    // since this case is very rare, we just redraw the whole layer
                    if (record.LabelPositionType == (byte)LabelPositionType.OnLine)
                    {
                        ta.HandleLabelRedraw(this,
                            new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity));
                        if (eventType == EventHub.EventType.GlobalOverlapChanged)
                        {
                            ta.FinishLabelRedraw();
                        }
                        return;
                    }

                    // determine bounding rect for handling by hosting map layer
                    // (it will store it for redraw and draw it visible if necessary)                
                    RectF rc = GetLayoutBoundingBox(idx, _mapLayer, proj, transf,
                        refPoint, columns);

                    ta.HandleLabelRedraw(this, rc);
                    if (eventType == EventHub.EventType.GlobalOverlapChanged)
                    {
                        ta.FinishLabelRedraw();
                    }

                    // increase redraw area for top corner mainly due to possible
                    // external altenation of label position mode and the relatively
                    // large change in the label anchor points on external changes
                    if (record.LabelPositionType == (byte)
                        LabelPositionType.FreeWithAnchor)
                    {
                        // The redraw area is widened to include the geo anchor point, so that the
                        // line from the label to the anchor is also repainted.
                        rc = rc.AddL(transf.ApplyForward(
                            proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(idx))));
                        _mapLayer.AddRedrawRectangle(rc, true);
                    }
                }
            }
        }

        internal IEnumerable<RectF> GetOverlappingLabelRects(RectF labelRect)
        {
            // Every object's label is a candidate. Each is checked against its own full bounding
            // box.
            for (int currentIndex = 0; currentIndex < _layer.PhysicalObjectCount_Impl; currentIndex++)
            {
                RGX_LabelRendererRecord currentRecord = ReadLRR(currentIndex, false);
                RectF currentRect = GetLayoutBoundingBox(currentIndex, _mapLayer,
                        _mapLayer.Map.Projection, _mapLayer.Map.Transformation,
                        _mapLayer.Map.CentralPoint, GetUsedColumns());

                if (currentRect.IntersectsWith(labelRect) || labelRect.IntersectsWith(currentRect))
                    yield return currentRect;
            }

            yield break;
        }

        #endregion

        #region Maxima calculation
        public void Destroy()
        {
            // The block is freed and the offset set to -1, so a second call or a later Revert
            // finds no block to touch.
            if (_dataOffset >= 0) {
                _owner.Project.DeallocateBlock(_dataOffset);
                _dataOffset = -1;
            }
            Dispose();
        }

        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem,
            Transformation transf, IProjection proj, Point refPoint)
        {
            // This starts as an inverted rectangle; every edge is set again at the end.
            RECTANGLE rc = new RECTANGLE(Int32.MinValue, Int32.MaxValue,
                Int32.MaxValue, Int32.MinValue);

            // see optimization "inverse" on wiki

            // build dummy length strings for each column without deletion of single characters
            string[] letterCount = new string[_columns.Count];

            for (int i = 0; i < _columns.Count; i++)
            {
                // It can happen that a label column (_columns) has no more
                // corresponding column (if the column was deleted for example). This has to be checked in here.
                Column column = _layer.GetColumnByID(_columns[i]) as Column;
                if (column == null)
                {
                    // Label columns that no longer exist in the layer add an empty line, so text
                    // lines still line up with _columns.
                    letterCount[i] = "";
                }
                else
                {
                    int length = 0;

                    // String columns use their declared length and all other columns use 20
                    // characters. Prefix and suffix are added, and 'W' stands for the widest
                    // letter. Example: a 10-character column with prefix "$" gives 11 Ws.
                    if (column.Type == ColumnType.CString)
                        length = column.Length;
                    else
                        length = 20; // sufficiently large for all double values reasonable for visualization

                    length += column.Prefix.Length + column.Suffix.Length;

                    StringBuilder sb2 = new StringBuilder();
                    for (int k = 0; k < length; k++)
                    {
                        sb2.Append('W');
                    }
                    letterCount[i] = sb2.ToString();
                }
            }

            // now get maximum text bounding box for each font (in flexible case) / first
            // font (in fixed case) and find maximum text rectangle in circumscribed
            // circle. Larger attribute values effectively will not be shown 
            // maximum rectangle is stored in LabelRenderer variable
            // _maximumLabelOffset for use in GetLayoutBoundingBox() which is used during
            // cached drawing of labels (this avoids font related code duplication)
            double maximumLabelOffsetNorm = 0;
            float currentScale = (float)Map.CalcScale(proj, transf, refPoint,
                skinItem, _mapLayer);
            IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, currentScale);
            for (int i = 0; i < fonts.Count; i++)
            {
                FontDescription[] nf = new FontDescription[fonts[i].Length];
                for (int j = 0; j < fonts[i].Length; j++)
                {
                    nf[j] = fonts[i][j];
                    if (nf[j].Fixation == SizeFixationType.Geo)
                    {
                        // projection fixed commands are handled as if
                        // layout fixed for label width calculation
                        nf[j].Size = (float)(nf[j].Size *
                            Math.Sqrt(Math.Abs(transf.XScaleFactor *
                            transf.YScaleFactor)));
                        nf[j].Fixation = SizeFixationType.Layout;
                    }
                }
                // measure dummy idxText dimension under influence of all set 
                // layout operations (make sure convention for layout operations 
                // specified in first parameter ignores zoom, scrolling and 
                // rotation)
                RectF rec = DrawManager.GetFormattedLayoutTextBoundingRect(
                    new PointF(0, 0), 0, letterCount, ContentAlignment.MiddleCenter,
                    nf);

                // availability of rotation commands makes calculation of whole 
                // bounding box around orientation independent circle 
                // CIRCUMSCRIBED by text rectangle necessary
                double offsetNorm = Math.Sqrt((double)(rec.AbsWidth * rec.AbsWidth +
                    rec.AbsHeight * rec.AbsHeight));

                maximumLabelOffsetNorm = Math.Max(maximumLabelOffsetNorm, offsetNorm);
            }

            
            // The maximum label offset was calculated the wrong way in some cases.
            // This could lead to faulty label redraw calculation (happened after adding translations in
            // a user function and afterwards reverting to the previous paste version).
            // Moreover this caused the maximum label offset value to be different between the creating
            // and consuming transaction. For reasons not very clear this had a negative impact for
            // the label redraw in this particular case.
            // Therefore the calculation was modified to yield comparable results (depending only on the
            // longest label) and added a couple of safeness factors for rounding issues.
            rc.Top = (int)Math.Ceiling(maximumLabelOffsetNorm);
            rc.Right = (int)Math.Ceiling(maximumLabelOffsetNorm);
            rc.Bottom = -rc.Top;
            rc.Left = -rc.Right;

            return rc;
        }
        #endregion

        #region creation and copy functions
        private LabelRenderer()
        {
        }

        public unsafe IBackendRenderer CreateCopy(ILayer forLayer)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            LabelRenderer lr = new LabelRenderer();
            lr._layer = (Layer)forLayer;
            lr._owner = (Layer)forLayer;
            // A layer-level copy has no map layer. Its maximum offset is zeroed here and its event
            // registration is left undone.
            lr._mapLayer = null;
            lr._disposed = false;
            lr._columns = new List<int>(_columns);
            lr._fonts = new List<FontDescription[]>();
            foreach (FontDescription[] desc in _fonts)
            {
                lr._fonts.Add((FontDescription[])desc.Clone());
            }
            lr._pens = new List<PenDescription>(_pens);
            for (int i = 0; i < lr._pens.Count; i++)
            {
                lr._pens[i] = (PenDescription)lr._pens[i].Clone();
            }
            lr._projectID = ((Project)forLayer.Project).ID;

            lr._writeBackInternalOffset = -1;

            // The copy gets its own data block of the same size, and the contents after the header
            // are copied across between the two owner keys. The header is left to the new block,
            // so the two renderers never share stored data.
            if (_dataOffset >= 0)
            {
                long oldSize = _owner.Project.GetBlockSize(_dataOffset);
                lr._dataOffset = lr._owner.Project.AllocateBlock(
                    Tools.GetIntKey(lr._owner.Key),
                    oldSize);

                _owner.Project.CopyBlockTo(
                    _dataOffset,
                    sizeof(RGX_BlockHeader),
                    lr._owner.Project,
                    lr._dataOffset,
                    sizeof(RGX_BlockHeader),
                    oldSize - sizeof(RGX_BlockHeader),
                    false,
                    _owner.Key,
                    lr._owner.Key);

                lr._owner.Project.Save(lr._dataOffset, lr._owner.Key);
            }
            else {

                // Without stored data, the copy keeps the negative offset as well.
                lr._dataOffset = _dataOffset;
            }

            lr._lastFontUsed = _lastFontUsed;
            lr._lastPenUsed = _lastPenUsed;
            lr._lastVisibility = _lastVisibility;
            lr._overlapControl = _overlapControl;
            lr._minimumLabelDistance = _minimumLabelDistance;
            lr._maximumLabelOffset = new RECTANGLE(0, 0, 0, 0);

            // dummy only, never saved
            lr._noAutoOverlap = _noAutoOverlap;
            return lr;
        }

        public unsafe IBackendRenderer CreateCopy(IMapLayer forMapLayer)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            LabelRenderer lr = new LabelRenderer();
            lr._layer = (Layer)forMapLayer.Layer;
            lr._owner = (Layout)forMapLayer.Map.Layout;
            lr._mapLayer = (MapLayer)forMapLayer;
            lr._disposed = false;
            lr._columns = new List<int>(_columns);
            lr._fonts = new List<FontDescription[]>();
            foreach (FontDescription[] desc in _fonts)
            {
                lr._fonts.Add((FontDescription[])desc.Clone());
            }
            lr._pens = new List<PenDescription>(_pens);
            for (int i = 0; i < lr._pens.Count; i++)
            {
                lr._pens[i] = (PenDescription)lr._pens[i].Clone();
            }

            lr._projectID = lr._owner.Project.ID;
            lr._writeBackInternalOffset = -1;

            if (_dataOffset >= 0)
            {
                long oldSize = _owner.Project.GetBlockSize(_dataOffset);
                lr._dataOffset = lr._owner.Project.AllocateBlock(
                    Tools.GetIntKey(lr._owner.Key), oldSize);

                _owner.Project.CopyBlockTo(
                    _dataOffset,
                    sizeof(RGX_BlockHeader),
                    lr._owner.Project,
                    lr._dataOffset,
                    sizeof(RGX_BlockHeader),
                    oldSize - sizeof(RGX_BlockHeader),
                    false,
                    _owner.Key,
                    lr._owner.Key);

                lr._owner.Project.Save(lr._dataOffset, lr._owner.Key);
            }
            else {
                lr._dataOffset = _dataOffset;
            }

            lr._lastFontUsed = _lastFontUsed;
            lr._lastPenUsed = _lastPenUsed;
            lr._lastVisibility = _lastVisibility;
            lr._overlapControl = _overlapControl;
            lr._minimumLabelDistance = _minimumLabelDistance;
            if (_mapLayer != null)
            {
                // The maximum offset is only taken over when the source belongs to a map layer.
                // Otherwise it is computed fresh, so copies give the same redraw areas in every
                // Undo/Redo state.
                lr._maximumLabelOffset = _maximumLabelOffset;
            }
            else
            {
                // Also initialize the correct maximum offset value in the BlackLayer related copies
                // as well, otherwise the label redraw calculation is messed up and could return
                // different values depending on the Undo/Redo state.
                lr.InitMaxLabelOffset();
            }

            // dummy only, never saved
            lr._noAutoOverlap = _noAutoOverlap;
            return lr;
        }
        #endregion // CreateCopy
    } // class

} //namespace
