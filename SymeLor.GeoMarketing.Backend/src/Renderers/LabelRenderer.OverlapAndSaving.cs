using SymeLor.GeoMarketing.Projections;
using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Web.UI;
using System.IO;
using System.Web;
using SymeLor.GeoMarketing.LowLevelBackend;


namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Provides a renderer for layers which are to be drawn with labels.
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        // The fields of the class are declared in LabelRenderer.cs.

        #region private methods

        /// <summary>
        /// Calculates the bounding box of a geo object's label
        /// </summary>
        /// <param name="objIdx">physical index of the geo object</param>
        /// <param name="skinItem">skinItem containing rendering attributes used to calculate font sizes from world to layout</param>
        /// <param name="projection">projection used to translate geo coordinates to world coordinates</param>
        /// <param name="transformation">transformation used to translate world coordinates to layout coordinates</param>
        /// <param name="centralPoint">central point of the map</param>
        /// <returns>bounding box of the label's text</returns>
        private RectF GetLayoutBoundingBox(int objIdx, IMapItem skinItem, IProjection projection, Transformation transformation, Point centralPoint, List<Column> usedColumns)
        {
            // A box with Left = MaxValue and Right = MinValue is inverted. It serves as the empty
            // result for "no label", so it never overlaps or extends anything.
            if (_mapLayer == null) return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            _owner.ReadLock();
            _layer.ReadLock();
            IMap map = skinItem.Map;
            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // Deleted objects, and objects grouped under a master item, have no label of their
            // own.
            if (_layer.IsDeletedOrGrouped_Impl(objIdx)) return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
            lrr = ReadLRR(objIdx, false);
            if ((lrr.Visibility & (byte)LabelVisibility.OverlapControl) == (byte)0) return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
            IBackendRenderer activeRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
            // The active renderer may forbid a label for this object even when the record marks it
            // visible.
            if (!activeRenderer.AllowLabel(objIdx)) return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            Point center = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIdx);
            Point anchor;
            ContentAlignment align;

            if (lrr.LabelPositionType == (byte)LabelPositionType.Aligned)
            {
                align = SymeLor.GeoMarketing.Shared.Tools.FromByteCode(lrr.OuterAlignment);
                anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Aligned, center, ref align, skinItem, projection, transformation, centralPoint);
            }
            else
            {
                align = ContentAlignment.MiddleCenter;
                // Free positions are always centred on their anchor. Only the local copy of the
                // record is changed here; nothing is written back.
                lrr.OuterAlignment = SymeLor.GeoMarketing.Shared.Tools.ToByteCode(ContentAlignment.MiddleCenter);

                // For free positions, LabelAnchorPoint is stored relative to the object's
                // centroid, so the centroid is added to get the absolute point.
                anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Free, AddPoint(lrr.LabelAnchorPoint, center), ref align, skinItem, projection, transformation, centralPoint);
            }

            float scale = Map.CalcScale(projection, transformation, centralPoint, skinItem, _mapLayer);

            IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, scale);
            // The font array is copied element by element, so turning absolute sizes into layout
            // sizes below does not touch the arrays returned by GetFonts.
            FontDescription[] fonts_desc = new FontDescription[fonts[lrr.FontIndex].Length];
            for (int ind = 0; ind < fonts[lrr.FontIndex].Length; ind++) fonts_desc[ind] = fonts[lrr.FontIndex][ind];
            for (int i = 0; i < fonts_desc.Length; i++)
            {
                // Absolute sizes are in geo units. They are converted to layout units once and
                // marked Relative, so the text measurement reads them as layout sizes.
                if (fonts_desc[i].Fixation == SizeFixationType.Geo)
                {
                    fonts_desc[i].Size = (float)Map.GeoToLayout(transformation, fonts_desc[i].Size);
                    fonts_desc[i].Fixation = SizeFixationType.Layout;
                }
            }

            int dummy;
            bool dummy_hasColumnData;
            string[] txt = GetLabelText(usedColumns, objIdx, out dummy, out dummy, out dummy_hasColumnData);

            return DrawManager.GetFormattedLayoutTextBoundingRect(anchor, lrr.Angle, txt, align, fonts_desc);
        }

        /// <summary>
        /// Variant that takes the outer alignment from the caller and the projection,
        /// transformation and scale from the item's map, instead of from a draw manager.
        /// </summary>
        private RectF GetLayoutBoundingBox(int objIdx, IMapItem skinItem, List<Column> usedColumns, ContentAlignment outerAlignment)
        {
            if (_mapLayer == null) 
                return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            _owner.ReadLock();
            _layer.ReadLock();

            IMap map = skinItem.Map;
            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            if (_layer.IsDeletedOrGrouped_Impl(objIdx))
                return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            lrr = ReadLRR(objIdx, true);
            if ((lrr.Visibility & (byte)LabelVisibility.OverlapControl) == (byte)0) 
                return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

            Point anchor;
            ContentAlignment align = outerAlignment;

            IBackendRenderer activeRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
            Point center = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIdx);
            anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Aligned, center, ref align, skinItem, map.Projection, map.Transformation, map.CentralPoint);

            // Use "intuitive" scale, so use (BackgroundScaleFactor*backgroundScale) as scale for RenderArea
            float scale = skinItem.Map.Scale;
            // For MapMixin items the map scale is divided by the background scale factor, so fonts
            // are chosen by the "intuitive" scale of the render area.
            if (skinItem is MapMixin) scale /= skinItem.Map.BackgroundScaleFactor;


            IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, scale);
            // Here the array from GetFonts is used without a copy, so the size conversion below
            // writes into the returned array.
            FontDescription[] fonts_desc = fonts[lrr.FontIndex];
            for (int i = 0; i < fonts_desc.Length; i++)
            {
                if (fonts_desc[i].Fixation == SizeFixationType.Geo)
                {
                    fonts_desc[i].Size = (float)map.GeoToLayout(fonts_desc[i].Size);
                    fonts_desc[i].Fixation = SizeFixationType.Layout;
                }
            }

            int dummy;
            bool dummy_hasColumnData;
            string[] txt = GetLabelText(usedColumns, objIdx, out dummy, out dummy, out dummy_hasColumnData);

            return DrawManager.GetFormattedLayoutTextBoundingRect(anchor, lrr.Angle, txt, align, fonts_desc);
        }




        private int GetFontIndex(int unsortedIndex)
        {
            // With one font or none there is nothing to choose, so index 0 is used.
            if (_fonts.Count <= 1) return 0;
            
            // A negative index selects the font recorded for the label with the largest font
            // index.
            if (unsortedIndex < 0) return _lastFontUsed;
            
            RGX_LabelRendererRecord lrr = ReadLRR(unsortedIndex, false);
            return lrr.FontIndex;
        }

        private int GetPenIndex(int unsortedIndex)
        {
            if (_pens.Count <= 1) return 0;
            
            if (unsortedIndex < 0) return _lastPenUsed;
            
            RGX_LabelRendererRecord lrr = ReadLRR(unsortedIndex, false);
            // Only Special positions carry a line pen. For every other type, -1 is returned.
            if (lrr.LabelPositionType != (byte)LabelPositionType.FreeWithAnchor) return -1;
            return lrr.LinePenIndex;
        }

        /// <summary>
        /// Returns position description of a label.
        /// All distances are given in the units of the primary geo index.
        /// </summary>
        /// <param name="unsortedIndex">unsorted physical geo object index</param>
        /// <returns>label position description</returns>
        public LabelPosition GetPosition(int unsortedIndex)
        {
            // Only non-negative unsorted indices are accepted.
            if (unsortedIndex < 0) throw new IndexOutOfRangeException();

            RGX_LabelRendererRecord lrr = ReadLRR(unsortedIndex, true);
            LabelPosition res = new LabelPosition();

            Point center = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);

            res.Visibility = (LabelVisibility)lrr.Visibility;
            res.PositionType = (LabelPositionType)lrr.LabelPositionType;
            res.OuterAlignment = Tools.FromByteCode(lrr.OuterAlignment);
            res.InnerAlignment = Tools.FromByteCode(lrr.InnerAlignment);
            res.Angle = lrr.Angle;
            res.LabelAnchor = AddPoint(lrr.LabelAnchorPoint, center);

            return res;
        }




        Point AddPoint(Point a, Point b) { return new Point(a.X + b.X, a.Y + b.Y); }

        #region implementing ILayerRenderer

        public ushort Type
        {
            get { return (ushort)BuiltinLayerRendererType.LabelRenderer; }
        }

        public void SaveTo(System.IO.BinaryWriter bw, bool saveBlocks, object exportHints)
        {
            ExportHints hints = (ExportHints)exportHints;

            // create file and 
            bw.Write(Type);
            // The size is written before the data, so a reader can skip this renderer's block. It
            // must match exactly what the rest of SaveTo writes.
            bw.Write(GetDataSize(exportHints));

            // create data to write
            RGX_LabelRenderer lrend = new RGX_LabelRenderer();
            lrend.ColumnCount = _columns.Count;
            // When export hints are given, only the fonts and pens listed in them are counted and
            // written.
            lrend.FontCount = hints == null ? _fonts.Count : hints.usedFonts.Count;
            lrend.PenCount = hints == null ? _pens.Count : hints.usedPens.Count;
            lrend.DataBlockOffset = _dataOffset;
            lrend.LastFontUsed = _lastFontUsed;
            lrend.LastPenUsed = _lastPenUsed;

            // check if last font or pen are not used (important for woking with project server!)

            int i, j;

            if (hints != null)
            {
                // LastFontUsed is lowered by one for every index from _lastFontUsed down to 0 that
                // is missing from the used fonts, because those indices are not written. For
                // example, with _lastFontUsed 3 and fonts 1 and 3 used, the saved value is 1.
                for (i = _lastFontUsed; i >= 0; i--)
                {
                    if (!hints.usedFonts.ContainsKey(i)) lrend.LastFontUsed -= 1;
                }
                for (j = _lastPenUsed; j >= 0; j--)
                {
                    if (!hints.usedPens.ContainsKey(j)) lrend.LastPenUsed -= 1;
                }
            }

            // The four offset values are written only when a map layer is attached. GetDataSize
            // counts them under the same condition.
            bool hasMaximumLabelOffset = (_mapLayer != null);


            lrend.Flags = 0;
            if (_lastVisibility != default(LabelVisibility))
                lrend.Flags |= (byte)LabelRendererFlags.LastVisDifferent;
            if (_lastVisibility == LabelVisibility.Inverted)
                lrend.Flags |= (byte)LabelRendererFlags.LastVisInverted;
            if (_overlapControl) lrend.Flags |= (byte)LabelRendererFlags.OverlapControl;
            if (_minimumLabelDistance > 0) lrend.Flags |= (byte)LabelRendererFlags.MinLabelDist;
            // The flags tell a reader which optional values follow the fixed record. They must
            // match the optional writes that come after it.
            if (hasMaximumLabelOffset) lrend.Flags |= (byte)LabelRendererFlags.NewMaximumLabelOffset;

            lrend.WriteTo(bw);

            // create additional data
            if (_minimumLabelDistance > 0)
                bw.Write(_minimumLabelDistance);

            if (hasMaximumLabelOffset)
            {
                bw.Write(_maximumLabelOffset.Left);
                bw.Write(_maximumLabelOffset.Top);
                bw.Write(_maximumLabelOffset.Right);
                bw.Write(_maximumLabelOffset.Bottom);
            }

            for (i = 0; i < _columns.Count; i++)
                bw.Write(_columns[i]);

            for (i = 0; i < _fonts.Count; i++)
            {
                if (hints == null || hints.usedFonts.ContainsKey(i))
                {
                    RGX_FontDescription fontDesc = new RGX_FontDescription();
                    // An empty font set is written as the default font, so every counted font slot
                    // gets a record. Only the first font of each set is stored.
                    if (_fonts[i].Length > 0)
                    {
                        fontDesc = new RGX_FontDescription(_fonts[i][0]);
                    }
                    else
                    {
                        fontDesc = new RGX_FontDescription(FontDescription.CreateDefault());
                    }
                    fontDesc.WriteTo(bw);
                }
            }
            for (j = 0; j < _pens.Count; j++)
            {
                if (hints == null || hints.usedPens.ContainsKey(j))
                {
                    RGX_PenDescription pendesc = new RGX_PenDescription(_pens[j]);
                    pendesc.WriteTo(bw);
                }
            }
            // Record blocks are saved only when asked for and only when a block has been
            // allocated.
            if (saveBlocks && _dataOffset >= 0)
                ((Project)_owner.Project).Save(_dataOffset, _owner.Key);
        }

        public unsafe int GetDataSize(object exportHints)
        {
            ExportHints hints = (ExportHints)exportHints;
            int n;
            // The size is built from the same conditions SaveTo uses for writing. The two must be
            // changed together.
            n = sizeof(RGX_LabelRenderer);
            if (_minimumLabelDistance > 0) n += sizeof(Int32);
            if (_mapLayer != null) n += 4 * sizeof(Int32);
            n += sizeof(Int32) * _columns.Count;
            if (hints != null)
            {
                n += sizeof(RGX_FontDescription) * hints.usedFonts.Count;
                n += sizeof(RGX_PenDescription) * hints.usedPens.Count;
            }
            else
            {
                n += sizeof(RGX_FontDescription) * _fonts.Count;
                n += sizeof(RGX_PenDescription) * _pens.Count;
            }

            return n;

        }
        #endregion
        #endregion
    }






    #region Overlap/Streetnames

    partial class LabelRenderer
    {
        internal MapLayerOverlapData GetOverlapData(BoundingBox geoBox, RECTANGLE layoutRect, DrawManager drawManager, MapItem skinItem, int[] sortedIndices, Generic2DIndex<bool> overlapControlTree, Dictionary<string, List<Point>> labelPoints,
            StreetLabelData sld, Dictionary<Point, bool> streetLayoutCrossings, LabelForceMode forceMode, FutureCancelCallback cancelled)
        {
            MapLayerOverlapData res = new MapLayerOverlapData();

            res.FreeLabels = null;

            List<Column> usedColumns = GetUsedColumns();
            // Without label columns there is nothing to draw: DrawnIndices stays null and
            // FreeLabels stays null.
            if (usedColumns.Count == 0) return res;

            // Without an overlap tree, no label indices are chosen here. Each index is then left
            // to the caller.
            if (overlapControlTree != null)
            {
                if (forceMode == LabelForceMode.Forced)
                    res.DrawnIndices = GetForcedIndices(geoBox, layoutRect, drawManager, skinItem, sortedIndices, overlapControlTree, labelPoints, usedColumns, cancelled);
                else if (forceMode == LabelForceMode.Unforced)
                    res.DrawnIndices = GetNonOverlappingIndices(geoBox, layoutRect, drawManager, skinItem, sortedIndices, overlapControlTree, labelPoints, usedColumns, cancelled);
                else
                    res.DrawnIndices = null;
            }
            else
            {
                res.DrawnIndices = null;
            }
            if (cancelled())
                return res;

            // If no street mappings, we are ready.
            if (_layer.Type != LayerType.Line)
                return res;

            // If NoAutoOverlap is set, we are ready.
            if (_noAutoOverlap)
                return res;

            // Street and river labelling needs a tree. A new tree is created when none was passed,
            // so these labels still avoid one another.
            if (overlapControlTree == null)
                overlapControlTree = new Generic2DIndex<bool>();

            // The scale decides between street labels and river labels.
            if (TestForStreetLabels(skinItem, Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer)))
            {
                // Using street labels
                if (cancelled())
                    return res;

                if (forceMode == LabelForceMode.Additional)
                    res.FreeLabels = CreateAdditionalLabels(drawManager, skinItem, sld, streetLayoutCrossings, overlapControlTree, usedColumns, cancelled);
                else
                    res.FreeLabels = CreateStreetLabels(geoBox, drawManager, skinItem, sld, streetLayoutCrossings, overlapControlTree, usedColumns, forceMode == LabelForceMode.Forced, cancelled);
            }
            else
            {
                if (forceMode == LabelForceMode.Additional)
                    res.FreeLabels = CreateAdditionalLabels(drawManager, skinItem, sld, streetLayoutCrossings, overlapControlTree, usedColumns, cancelled);
                else
                    // Using river labels
                    // Labels that already have been drawn in the MapLayer.ought to have priority
                    // So don't reset overlapping control tree
                    res.FreeLabels = CreateRiverLabels(geoBox, layoutRect, drawManager, skinItem, sortedIndices, overlapControlTree, sld, usedColumns, forceMode == LabelForceMode.Forced, cancelled);
            }

            return res;
        }

        internal List<Column> GetUsedColumns()
        {
            var usedColumns = new List<Column>();

            // Get Columns
            Column c;
            foreach (int layerColumnID in _columns)
            {
                c = (Column)_layer.GetColumnByID(layerColumnID);
                // This layer doesn't have a column with this ID, should never happen
                if (c == null) 
                { usedColumns.Add(null); }
                else 
                { usedColumns.Add(c); }
            }
            return usedColumns;
        }

        /// <summary>
        /// Returns array of unsorted indices of geo objects whose labels can be plotted
        /// without overlapping other labels which have been plotted before (i.e. have a lower index).
        /// </summary>
        /// <param name="geoBox">geo box of the map</param>
        /// <param name="layoutRect">layout rectangle</param>
        /// <param name="drawManager">current drawmanager</param>
        /// <param name="sortedIndices">array of sorted indices</param>
        /// <returns>array of unsorted indices</returns>
        private unsafe int[] GetNonOverlappingIndices(BoundingBox geoBox, RECTANGLE layoutRect, DrawManager drawManager, IMapItem skinItem, int[] sortedIndices,
            Generic2DIndex<bool> overlapControlTree, Dictionary<string, List<Point>> labelPositions, List<Column> usedColumns, FutureCancelCallback cancelled)
        {

            if (usedColumns.Count == 0) return new int[0];

            // When automatic labels are suppressed, this method draws no labels at all.
            if (_noAutoOverlap) return new int[0];

            List<int> res = new List<int>();

            _owner.ReadLock();
            _layer.ReadLock();
            TestRealloc(false);

            IProjection projection = drawManager.Projection;
            Transformation transformation = drawManager.Transformation;

            int _maxFontsizeInLayout = 0;
            float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
            IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, scale);
            // When no fonts exist for the current scale, a default font array is set up and the
            // fonts are fetched again.
            if (fonts.Count == 0 || fonts[0] == null || fonts[0].Length == 0)	// this is default for the map layer scale dependence regime
            {
                SetDefaultFontArray();
                fonts = GetFonts((MapItem)skinItem, scale);
            }
            FontDescription[][] fonts_transl = new FontDescription[fonts.Count][];
            for (int j = 0; j < fonts.Count; j++)
            {
                fonts_transl[j] = new FontDescription[fonts[j].Length];
                for (int i = 0; i < fonts[j].Length; i++) fonts_transl[j][i] = fonts[j][i];
                for (int i = 0; i < fonts_transl[j].Length; i++)
                {
                    int size = (int)Math.Ceiling(fonts_transl[j][i].Size);
                    if (fonts_transl[j][i].Fixation == SizeFixationType.Geo)
                        size = (int)Math.Ceiling(Math.Max(transformation.XScaleFactor, transformation.YScaleFactor) * fonts_transl[j][i].Size);
                    fonts_transl[j][i].Size = size;
                    fonts_transl[j][i].Fixation = SizeFixationType.Layout;
                    fonts_transl[j][i] = fonts_transl[j][i];
                    _maxFontsizeInLayout = Math.Max(_maxFontsizeInLayout, size);
                }
            }
            FontDescription[] lastfont = new FontDescription[_columns.Count];
            for (int i = 0; i < lastfont.Length; i++)
                lastfont[i] = FontDescription.CreateDefault();

            drawManager.LayerType = LayerType.Line;


            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            SymeLor.GeoMarketing.LowLevelBackend.CacheManager cache = Backend.CacheManager;

            IBackendRenderer activeRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
            // Objects outside the map can still place their label inside it through the label
            // offset. The search area is therefore widened by the largest allowed offset.
            BoundingBox searchBox = ExtendBoundingBox(geoBox, _maximumLabelOffset);
            RECTANGLE layoutBox = new RECTANGLE(transformation.ApplyForward(projection.Project(searchBox), true));

            // Maximum bounding box offset for layout primitives
            RECTANGLE maxBBOffset = GetMaxDrawOffset(skinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            double testExtend = Math.Max(maxBBOffset.AbsWidth / drawManager.Transformation.XScaleFactor, maxBBOffset.AbsHeight / drawManager.Transformation.YScaleFactor);

            // At this point, searchBox contains the bounding box of all geo objects that have a chance to have a label inside the waiter
            // So extend it early by the maximum drawing offset
            searchBox.ExtendBuffer((float)projection.Unproject((float)testExtend, searchBox.Center));

            // ...also check if search area is independet of the maximum label offset
            // i.e. if there is a symbol (e.g. square) the label anchor is at its bottom right,
            // so its bounding box may overlap into the search area, if the anchor point is outside the
            // search area!
            // So extend the layoutBox by the maximum drawing offset
            layoutBox.Left = layoutBox.Left + maxBBOffset.Left;
            layoutBox.Right = layoutBox.Right + maxBBOffset.Right;
            layoutBox.Top = layoutBox.Top + maxBBOffset.Top;
            layoutBox.Bottom = layoutBox.Bottom + maxBBOffset.Bottom;

            // Find first block of geo objects inside waiter
            int indexInTileArray = 0, firstIndexNotInBlock = -1;
            // With tiles, firstIndexNotInBlock starts at 0, so the first tile is read when objIdx
            // is 0. Without tiles it stays -1 and never matches, so every object is tested.
            if (_layer.UseTiles_Impl) firstIndexNotInBlock = 0;

            for (int objIdx = 0; objIdx < _layer.PhysicalObjectCount_Impl; objIdx++)
            {
                // Optimization using Tiles/ChunkList: Jump to next block.
                if (objIdx == firstIndexNotInBlock)
                {
                    RGX_TileDescription ctd = new RGX_TileDescription();
                    ((Project)_layer.Project).ReadTo(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader) + 4 + (long)indexInTileArray * sizeof(RGX_TileDescription), &ctd, sizeof(RGX_TileDescription), _layer.Key);
                    indexInTileArray++;
                    firstIndexNotInBlock = ctd.FirstObjectIndex + ctd.ObjectCount;
                    if (!ctd.BoundingBox.ToBoundingBox().Overlaps(searchBox))
                    {
                        // Moves to the last object of a tile that lies outside the search box. The
                        // loop increment then lands on firstIndexNotInBlock, so the next tile is
                        // read at once. For example, a tile with FirstObjectIndex 100 and
                        // ObjectCount 50 sets objIdx to 149, and the loop goes on at 150.
                        objIdx = firstIndexNotInBlock - 1;
                        continue;
                    }
                }

                if (cancelled())
                    return res.ToArray();

                // Skip geo object if it is deleted or grouped with a master item
                if (_layer.IsDeletedOrGrouped_Impl(objIdx)) continue;

                // Skip geo object if not visible
                if (!IsObjectVisible(objIdx)) continue;

                // Skip geo object if not in array of indices to be tested
                if (sortedIndices != null && Array.BinarySearch(sortedIndices, objIdx) < 0) continue;

                if (drawManager.Cancelled) break;

                // Read Label Renderer record
                lrr = ReadLRR(objIdx, false);

                // Skip if visibility is forced off
                if ((lrr.Visibility & (byte)LabelVisibility.OverlapControl) == 0) continue;

                // Skip geo object if it is forbidden to show it
                if (!activeRenderer.AllowLabel(objIdx)) continue;

                Point center = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIdx);
                Point anchor;
                Point innerAnchor;

                // SpecialFree labels are not placed by this overlap pass.
                if (lrr.LabelPositionType == (byte)LabelPositionType.OnLine) continue;

                if (lrr.LabelPositionType == (byte)LabelPositionType.Aligned)
                {
                    ContentAlignment align = Tools.FromByteCode(lrr.OuterAlignment);
                    innerAnchor = anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Aligned, center, ref align, skinItem, projection, transformation, drawManager.ReferencePoint);
                    // Only labels whose anchor lies in the widened layout box are considered.
                    if (!layoutBox.IsPointInsideL(innerAnchor)) continue;
                }
                else if (lrr.LabelPositionType == (byte)LabelPositionType.Free)
                {
                    ContentAlignment align = ContentAlignment.MiddleCenter;

                    innerAnchor = anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Free, AddPoint(lrr.LabelAnchorPoint, center), ref align, skinItem, projection, transformation, drawManager.ReferencePoint);
                    if (!layoutBox.IsPointInsideL(innerAnchor)) continue;
                }
                else	// i.e. LABPOSTYP_StreetsOnly, LABPOSTYP_Special
                {
                    ContentAlignment align = ContentAlignment.MiddleCenter;

                    innerAnchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Free, AddPoint(lrr.LabelAnchorPoint, center), ref align, skinItem, projection, transformation, drawManager.ReferencePoint);

                    // Calculate outer label position id great circle arc is inside waiter...
                    anchor = activeRenderer.GetAnchorPoint(objIdx, LabelPositionType.Free, center, ref align, skinItem, projection, transformation, drawManager.ReferencePoint);

                    // For Special and street-only labels, the box spans both the free anchor and
                    // the centroid anchor. The label is kept if any part of that span reaches the
                    // layout box.
                    RECTANGLE _bb = new RECTANGLE(innerAnchor.X, innerAnchor.Y, innerAnchor.X, innerAnchor.Y);
                    _bb = _bb.AddL(anchor);
                    if (!layoutBox.OverlapsL(_bb)) continue;
                }

                // Get label text
                int _unused1 = 1, _unused2 = 0;
                bool _unused3 = true;

                string[] label = GetLabelText(usedColumns, objIdx, out _unused1, out _unused2, out _unused3);
                // Objects with no column data get no label.
                if (_unused3) continue;


                StringBuilder builder = new StringBuilder();
                for (int j = 0; j < label.Length; j++)
                {
                    if (label[j] != null)
                        builder.AppendLine(label[j]);
                    else
                        builder.AppendLine();
                }
                string labelText = builder.ToString();

                // Labels with the same text are kept at least _minimumLabelDistance apart. This
                // check is used only when the distance is positive.
                if (labelPositions != null && labelPositions.ContainsKey(labelText))
                {
                    List<Point> _pointsList = labelPositions[labelText];
                    bool skip = false;
                    foreach (Point point in _pointsList)
                    {
                        if (_minimumLabelDistance > 0)
                            if (PointDist(point, innerAnchor) < _minimumLabelDistance)
                            {
                                skip = true;
                                break;
                            }
                    }
                    if (skip) continue;
                }



                RectF bb = GetLayoutBoundingBox(objIdx, skinItem, drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, usedColumns);
                // Left is rounded up and Right rounded down, which narrows the box horizontally.
                // Top is rounded down and Bottom rounded up.
                RECTANGLE labelBox = new RECTANGLE((int)Math.Ceiling(bb.Left), (int)Math.Floor(bb.Top), (int)Math.Floor(bb.Right), (int)Math.Ceiling(bb.Bottom));
                if (labelBox.OverlapsL(layoutBox))
                {
                    // Labels are accepted first come, first served. Once a box is in the tree, any
                    // later overlapping label is dropped.
                    if (!overlapControlTree.OverlapsAny(labelBox))
                    {
                        // Labels in the margin outside layoutRect are still added to the tree, so
                        // they block neighbours. They are returned only if they reach layoutRect.
                        overlapControlTree.Add(labelBox, true);
                        if (labelBox.OverlapsL(layoutRect))
                            res.Add(objIdx);

                        if (labelPositions != null)
                        {
                            if (!labelPositions.ContainsKey(labelText))
                            {
                                List<Point> _list = new List<Point>();
                                _list.Add(innerAnchor);
                                labelPositions[labelText] = _list;
                            }
                            else
                                labelPositions[labelText].Add(innerAnchor);
                        }
                    }
                }
            }
            return res.ToArray();
        }

        private static BoundingBox ExtendBoundingBox(BoundingBox geoBox, RECTANGLE maximumLabelOffset)
        {
            // First cut maximum offsets of to applied values.
            maximumLabelOffset.Left = Math.Max(maximumLabelOffset.Left, -360000000);
            maximumLabelOffset.Right = Math.Min(maximumLabelOffset.Right, 360000000);
            maximumLabelOffset.Bottom = Math.Max(maximumLabelOffset.Bottom, -180000000);
            maximumLabelOffset.Top = Math.Min(maximumLabelOffset.Top, 180000000);

            BoundingBox extendedBox = geoBox;
            // Latitude is clamped to ±90000000, so the box never goes past the poles.
            extendedBox.North = Math.Min(extendedBox.North + maximumLabelOffset.Top, 90000000);
            extendedBox.South = Math.Max(extendedBox.South + maximumLabelOffset.Bottom, -90000000);

            // A box that is smaller across the back meridian keeps its extent in BackWest and
            // BackEast, on a 0 to 360000000 range. West and East are then set to the full range.
            if (extendedBox.SmallerFromBack)
            {
                // North and south are OK. West and East have to be applied to BackWest and BackEast. Cut new values at old ones.
                extendedBox.West = -180000000;
                extendedBox.East = 180000000;
                extendedBox.BackWest = Math.Max(extendedBox.BackWest + maximumLabelOffset.Left, 0);
                extendedBox.BackEast = Math.Min(extendedBox.BackEast + maximumLabelOffset.Right, 360000000);
            }
            else
            {
                // North and South are OK, same for Back values.
                extendedBox.BackWest = 0;
                extendedBox.BackEast = 360000000;
                // West and East applied to West and East boundaries are cutted to ensure that they are properly stored
                extendedBox.West = Math.Min(geoBox.West, Math.Max(extendedBox.West + maximumLabelOffset.Left, -180000000));
                extendedBox.East = Math.Max(geoBox.East, Math.Min(extendedBox.East + maximumLabelOffset.Right, 180000000));
            }

            return extendedBox;
        }

        /// <summary>
        /// Reads a LabelRendererRecord for a specific geo object using its unsorted objIdx.
        /// This should be preferred to a direct read call.
        /// If the parameter checkRealloc is true, the block where the label renderer blocks are stored will
        /// be reallocated if needed.
        /// This should only take place if no argument has already been locked at the owner map layer or below.
        /// </summary>
        /// <param name="objIdx">unsorted object index</param>
        /// <param name="checkRealloc">checks for reallocation within the block containing the label renderer records</param>
        /// <returns>label renderer record</returns>
        private unsafe RGX_LabelRendererRecord ReadLRR(int objIdx, bool checkRealloc)
        {
            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // A negative offset means no record block has been allocated yet, so every object gets
            // default label settings.
            if (_dataOffset < 0)
            {
                SetToDefault(ref lrr);
                return lrr;
            }

            if (checkRealloc)
                TestRealloc(false);

            ((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * objIdx, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
            int objIdxKey = _layer.UnsortedIndexToKey_Impl(objIdx);
            // A record whose stored key differs from the object's current key does not belong to
            // this object. It is replaced with default values rather than used as it stands.
            if (objIdxKey != lrr.ObjectKey)
                UpdateWithDefault(ref lrr, objIdx, objIdxKey);
            return lrr;
        }
    }

    #endregion
}
