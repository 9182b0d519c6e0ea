/*
 * Picks which labels of a layer are forced, groups on-line street labels into named chains, and
 * supplies the geometry for running a label along a river outline. GetForcedIndices and
 * CreateStreetLabelData both walk the layer's objects in ascending index order. Both skip whole
 * tiles whose stored bounding box misses the area, then filter each object by deletion,
 * visibility, an optional sorted whitelist and its label record. GetForcedIndices measures each
 * candidate label and fills the caller's overlap tree and position map. CreateStreetLabelData
 * links segments that share a name and an endpoint, then splits each group into forced and
 * unforced line strings. DetermineOuterPaths uses ConvexHull2D, which sorts by theta, to split a
 * river's hull into two runs, and ChoosePreferredRun picks one of them using DistanceToLine and
 * RightOrLeftToLine.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Interfaces = SymeLor.GeoMarketing.Interfaces;
using Shared = SymeLor.GeoMarketing.Shared;
using LowLevelBackend = SymeLor.GeoMarketing.LowLevelBackend;
using RECTANGLE = SymeLor.GeoMarketing.Shared.RECTANGLE;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Layer renderer for all labels
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer, Interfaces.ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region subroutines

        /// <summary>
        /// computes indices of labels to force, in sorted format
        /// </summary>
        /// <param name="geoBox">for forceing labels with other forced labels</param>
        /// <param name="layoutRect">for forceing labels with borders, logos etc</param>
        /// <param name="drawManager">drawmanager from backend</param>
        /// <param name="skinItem">layer skindata</param>
        /// <param name="sortedIndices">sorted indices of labels, prescribes that only these labels should be forced</param>
        /// <param name="usedColumns">columns to use for label text</param>
        unsafe private int[] GetForcedIndices(Interfaces.BoundingBox geoBox, RECTANGLE layoutRect, LowLevelBackend.DrawManager drawManager, Interfaces.IMapItem skinItem, int[] sortedIndices, Interfaces.Generic2DIndex<bool> overlapControlTree, Dictionary<string, List<Point>> labelPositions, List<Column> usedColumns, FutureCancelCallback cancelled)
        {
            // With no text columns there is nothing to measure, so an empty array is returned
            // before any lock, font or tile work is done.
            if (usedColumns.Count == 0)
            {
                return new int[] { };
            }

            // Objects are visited in ascending index order and tile skips only jump forward, so
            // the returned array comes out sorted ascending.
            List<int> indicesList = new List<int>();

            // Read locks on the owner and the layer are taken before any record or tile data is
            // read below.
            _owner.ReadLock();
            _layer.ReadLock();
            TestRealloc(false);
            Interfaces.IProjection projection = drawManager.Projection;
            Shared.Transformation transformation = drawManager.Transformation;

            //determine maximum font size and punch pixel sizes through in case of fontsize fixation == maptype
            int maxFontSize = 0;

            // The map scale selects which font profiles GetFonts returns for this skin item.
            float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);

            var fontProfiles = GetFonts((MapItem)skinItem, scale);

            // An empty profile list, or a first profile that is null or empty, makes the default
            // font array get installed before the fonts are fetched again.
            if (fontProfiles.Count == 0 || fontProfiles[0] == null || fontProfiles[0].Length == 0)
            {
                SetDefaultFontArray();
                fontProfiles = GetFonts((MapItem)skinItem, scale);
            }

            // holding the punched font fontProfiles, only once created
            Shared.FontDescription[][] calculatedFonts = new Shared.FontDescription[fontProfiles.Count][];

            for (int fontProfileIndex = 0; fontProfileIndex < fontProfiles.Count; fontProfileIndex++)
            {
                // Each profile gets its own array, indexed the same way as the profile, so
                // lrr.FontIndex can later select it directly.
                calculatedFonts[fontProfileIndex] = new Shared.FontDescription[fontProfiles[fontProfileIndex].Length];
                
                for (int fontIndex = 0; fontIndex < fontProfiles[fontProfileIndex].Length; fontIndex++)
                {
                    calculatedFonts[fontProfileIndex][fontIndex] = fontProfiles[fontProfileIndex][fontIndex];
                }

                for (int fontIndex = 0; fontIndex < calculatedFonts[fontProfileIndex].Length; fontIndex++)
                {
                    // Sizes are rounded up to whole pixels, e.g. 9.2 becomes 10.
                    int actualSize = (int)Math.Ceiling((double)calculatedFonts[fontProfileIndex][fontIndex].Size);

                    // Geo-fixed sizes scale with the map: size 10 with scale factors 0.5 and 0.8
                    // uses the larger factor and becomes ceil(8.0) = 8 pixels.
                    if (calculatedFonts[fontProfileIndex][fontIndex].Fixation == Shared.SizeFixationType.Geo)
                    {
                        actualSize = (int)Math.Ceiling(Math.Max(transformation.XScaleFactor, transformation.YScaleFactor) * calculatedFonts[fontProfileIndex][fontIndex].Size);
                    }
                    calculatedFonts[fontProfileIndex][fontIndex].Size = actualSize;
                    // After the conversion every entry is pixel-fixed, so the text measurement
                    // below treats the size as pixels and does not scale it again.
                    calculatedFonts[fontProfileIndex][fontIndex].Fixation = Shared.SizeFixationType.Pixel;
                    // maxFontSize is the largest size over all profiles and only feeds the coarse
                    // bounding square built for each label.
                    maxFontSize = Math.Max(maxFontSize, actualSize);
                }
            }
            // Fallback fonts, one per entry of _columns, are used when a record's font index is
            // outside the calculated profiles.
            Shared.FontDescription[] defaultFont = new Shared.FontDescription[_columns.Count];
            for (int idx = 0; idx < defaultFont.Length; idx++)
            {
                defaultFont[idx] = Shared.FontDescription.CreateDefault();
            }

            drawManager.LayerType = Shared.LayerType.Line;
            RGX_LabelRendererRecord lrr;

            SymeLor.GeoMarketing.LowLevelBackend.CacheManager cacheManager = Backend.CacheManager;

            // The active renderer supplies the anchor points and the per-object AllowLabel filter;
            // the cast throws if it is not an IBackendRenderer.
            IBackendRenderer activeRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;

            // labels appearing in the ouside borders must also be korrekt, that's the reason to extend the boundingBox
            Interfaces.BoundingBox extendedBox = ExtendBoundingBox(geoBox, _maximumLabelOffset);

            // Pixel mask: the extended geo box projected and transformed into pixel space, used to
            // reject anchors that fall outside it.
            RECTANGLE pixelMaskRect = new RECTANGLE(transformation.ApplyForward(projection.Project(extendedBox), true));

            // The largest draw offset of the skin widens the pixel mask on each side, so labels
            // pushed out by an offset still count.
            RECTANGLE maxOffset = GetMaxDrawOffset(skinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);

            // determine the margin around ordinary labels for the actual project

            double marginX = Math.Max((double)maxOffset.AbsWidth / drawManager.Transformation.XScaleFactor, drawManager.Transformation.YScaleFactor / drawManager.Transformation.YScaleFactor);
            // The geo buffer is added after the pixel mask was computed, so only the tile overlap
            // test sees this extra margin.
            extendedBox.ExtendBuffer((float)projection.Unproject((float)marginX, extendedBox.Center));

            pixelMaskRect.Left += maxOffset.Left;
            pixelMaskRect.Right += maxOffset.Right;
            pixelMaskRect.Top += maxOffset.Top;
            pixelMaskRect.Bottom += maxOffset.Bottom;

            // Counts the tile descriptors read so far; it selects the next descriptor in the geo
            // index block.
            int physicalTileIndex = 0;

            unsafe
            {
                // Without tiles tileIndex stays -1, which no object index equals, so no descriptor
                // is ever read.
                int tileIndex = -1;
                if (_layer.UseTiles_Impl)
                {
                    tileIndex = 0;
                }
                for (int geoObjIdx = 0; geoObjIdx < _layer.PhysicalObjectCount_Impl; geoObjIdx++)
                {
                    if (geoObjIdx == tileIndex)
                    {
                        // The descriptor for the current tile sits after the block header and a
                        // uint, at physicalTileIndex times the descriptor size.
                        Interfaces.RGX_TileDescription tileDescription = new Interfaces.RGX_TileDescription();

                        ((Project)_layer.Project).ReadTo(_layer.GeoIndexBlockOffset, sizeof(Interfaces.RGX_BlockHeader) + sizeof(uint) + (long)physicalTileIndex * sizeof(Interfaces.RGX_TileDescription), &tileDescription, sizeof(Interfaces.RGX_TileDescription), _layer.Key);
                        physicalTileIndex += 1;
                        // tileIndex becomes the first object of the next tile. This relies on
                        // tiles covering consecutive object ranges in order: with FirstObjectIndex
                        // 100 and ObjectCount 50, the next descriptor is read at object 150.
                        tileIndex = tileDescription.FirstObjectIndex + tileDescription.ObjectCount;
                        if (!tileDescription.BoundingBox.ToBoundingBox().Overlaps(extendedBox))
                        {
                            // Setting the index to 149 in that example lets the loop increment
                            // land on 150, skipping every object of a tile that misses the
                            // extended box.
                            geoObjIdx = tileIndex - 1;
                            continue;
                        }
                    }

                    // On cancellation the labels accepted so far are returned, still sorted.
                    if(cancelled())
                    {
                        return indicesList.ToArray();
                    }

                    if (_layer.IsDeletedOrGrouped_Impl(geoObjIdx)
                         || !IsObjectVisible(geoObjIdx)
                       )
                    {
                        continue;
                    }

                    // sortedIndices must be ascending for the binary search; null means every
                    // object may be forced.
                    if (sortedIndices != null && Array.BinarySearch(sortedIndices, geoObjIdx) < 0)
                    {
                        continue;
                    }

                    // A cancelled draw manager leaves the loop and the method returns the labels
                    // collected up to that point.
                    if (drawManager.Cancelled)
                    {
                        break;
                    }

                    // Both visibility bits 0x01 and 0x02 must be set and the renderer must allow
                    // the label. CreateStreetLabelData reads bit 0x02 into each satellite record
                    // instead of filtering on it.
                    lrr = ReadLRR(geoObjIdx, false);
                    //no filters, layer is visible and objectvisible in default mode
                    if ((lrr.Visibility & 0x01) == 0 || (lrr.Visibility & 0x02) == 0 || !(activeRenderer.AllowLabel(geoObjIdx)))
                        continue;

                    //compute centroid only, if label is visible
                    /// Optimize performance because GetCentroid also computes objectbbox
                    var gCentroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(geoObjIdx);
                    // pt is where the text is anchored; reference is the anchor of the object
                    // itself, which differs only in the anchored free case.
                    Point pt;
                    Point reference;
                    ContentAlignment alignment;
                    // OnLine labels are not handled here; they go through CreateStreetLabelData.
                    if (lrr.LabelPositionType != (byte)Shared.LabelPositionType.OnLine)
                    {
                        ///anchor point from Code LabelPositionCode
                        if (lrr.LabelPositionType == (byte)Shared.LabelPositionType.Aligned)
                        {
                            // The stored alignment is decoded from its byte code and passed by
                            // ref, so GetAnchorPoint may replace it before the text is measured.
                            alignment = (ContentAlignment)Shared.Tools.FromByteCode(lrr.OuterAlignment);
                            pt = reference = activeRenderer.GetAnchorPoint(geoObjIdx, Shared.LabelPositionType.Aligned, gCentroid, ref alignment, skinItem, projection, transformation, drawManager.ReferencePoint);
                            if (!pixelMaskRect.IsPointInsideL(pt))
                                continue;
                        }

                        // central anchor point
                        else if (lrr.LabelPositionType == (byte)Shared.LabelPositionType.Free)
                        {
                            alignment = ContentAlignment.MiddleCenter;
                            // Free labels sit at the centroid plus the offset stored in the
                            // record, centred on that point.
                            pt = reference = activeRenderer.GetAnchorPoint(geoObjIdx, Shared.LabelPositionType.Free, AddPoint(lrr.LabelAnchorPoint, gCentroid), ref alignment, skinItem, projection, transformation, drawManager.ReferencePoint);

                            if (!pixelMaskRect.IsPointInsideL(pt))
                                continue;
                        }
                        else
                        {
                            // Any other position type keeps both the offset point and the plain
                            // centroid. The label is kept if the rectangle spanning the two
                            // touches the mask, so a leader between them may still be visible when
                            // the text is not.
                            alignment = ContentAlignment.MiddleCenter;
                            pt = activeRenderer.GetAnchorPoint(geoObjIdx, Shared.LabelPositionType.Free, AddPoint(lrr.LabelAnchorPoint, gCentroid), ref alignment, skinItem, projection, transformation, drawManager.ReferencePoint);
                            reference = activeRenderer.GetAnchorPoint(geoObjIdx, Shared.LabelPositionType.Free, gCentroid, ref alignment, skinItem, projection, transformation, drawManager.ReferencePoint);
                            RECTANGLE possibleMaskRect = new RECTANGLE(pt.X, pt.Y, pt.X, pt.Y);
                            possibleMaskRect = possibleMaskRect.AddL(reference);
                            if (!pixelMaskRect.OverlapsL(possibleMaskRect))
                                continue;
                        }

                        int lineWidth = 1;
                        int paddingTop = 0;
                        bool isSkinned;
                        // Returns the text lines per column plus the line width and top padding
                        // used for the coarse size; labels marked skinned are left out.
                        string[] text = GetLabelText(usedColumns, geoObjIdx, out lineWidth, out paddingTop, out isSkinned);

                        if (isSkinned)
                        {
                            continue;
                        }

                        // Coarse square around the anchor: with maxFontSize 12, lineWidth 2 and
                        // paddingTop 1 it reaches 36 pixels in each direction. Top is above Bottom
                        // in value, which the outward rounding below keeps.
                        int borderSize = lineWidth + paddingTop;
                        RECTANGLE boundingRect = new RECTANGLE();
                        boundingRect.Left = pt.X - maxFontSize * borderSize;
                        boundingRect.Right = pt.X + maxFontSize * borderSize;
                        boundingRect.Top = pt.Y + maxFontSize * borderSize;
                        boundingRect.Bottom = pt.Y - maxFontSize * borderSize;

                        bool add = true;
                        // For anchored free labels the square is widened to include the object's
                        // anchor before the layout test.
                        if (lrr.LabelPositionType == (byte)Shared.LabelPositionType.FreeWithAnchor)
                        {
                            boundingRect = boundingRect.AddL(reference);
                            if (!boundingRect.OverlapsL(layoutRect))
                                add = false;
                        }
                        else
                            if (!boundingRect.OverlapsL(layoutRect))
                                add = false;

                        if (add)
                        {
                            Shared.FontDescription[] curFonts = null;
                            // A font index outside the calculated profiles, negative included,
                            // falls back to the default fonts.
                            if (lrr.FontIndex >= 0 && lrr.FontIndex < calculatedFonts.Length)
                            {
                                curFonts = calculatedFonts[lrr.FontIndex];
                            }
                            else
                            {
                                curFonts = defaultFont;
                            }

                            // compute overlap detection box using computed font sizes
                            Shared.RectF layRect = LowLevelBackend.DrawManager.GetFormattedLayoutTextBoundingRect(new PointF((float)pt.X, (float)pt.Y), lrr.Angle, text, alignment, curFonts);

                            // Left and Bottom are floored and Top and Right ceiled, so the integer
                            // box encloses the measured float box.
                            RECTANGLE rectBB = new RECTANGLE((int)Math.Floor(layRect.Left), (int)Math.Ceiling(layRect.Top), (int)Math.Ceiling(layRect.Right), (int)Math.Floor(layRect.Bottom));

                            if (!rectBB.OverlapsL(layoutRect))
                            {
                                add = false;
                            }

                            // The measured box goes into overlapControlTree whether or not it
                            // touches the layout, so labels just outside still occupy space in the
                            // tree.
                            overlapControlTree.Add(rectBB, true);

                            if (add)
                            {
                                indicesList.Add(geoObjIdx);
                            }
                        }

                        // The lines are joined with line breaks, and null lines become empty
                        // lines, so the key keeps the line count. Every label that reaches this
                        // point is recorded, including ones the layout test rejected.
                        StringBuilder sb = new StringBuilder();
                        for (int j = 0; j < text.Length; j++)
                        {
                            if (text[j] != null)
                            {
                                sb.AppendLine(text[j]);
                            }
                            else
                            {
                                sb.AppendLine();
                            }
                        }

                        string newlineText = sb.ToString();

                        // A null labelPositions map simply skips position recording.
                        if (labelPositions != null)
                        {
                            // Labels with identical text share one list, collecting every anchor
                            // at which that text appears.
                            if (!labelPositions.ContainsKey(newlineText))
                            {
                                List<Point> list = new List<Point>();
                                list.Add(pt);
                                labelPositions[newlineText] = list;
                            }
                            else
                            {
                                labelPositions[newlineText].Add(pt);
                            }
                        }
                    } //offset label positionts
                } // for all drawable geo objects
            }
            return indicesList.ToArray();
        }

        /// <summary>
        /// Uses the map layer's per-view visibility when a map layer exists, otherwise the layer's
        /// default visibility for the object.
        /// </summary>
        protected bool IsObjectVisible(int unsortedIndex)
        {
            if (_mapLayer != null)
                return _mapLayer.IsObjectVisible_Impl(unsortedIndex);

            return _layer.IsObjectDefaultVisible_Impl(unsortedIndex);
        }

        /// <summary>
        /// Collects OnLine labels of a line layer into groups of segments that carry the same first
        /// text line and meet at identical pixel endpoints. It turns each group into ordered
        /// sequences and records into crossings the endpoints that each group joins internally.
        /// </summary>
        internal unsafe StreetLabelData CreateStreetLabelData(LowLevelBackend.DrawManager drawManager, MapItem skinItem, Interfaces.BoundingBox geoBox, RECTANGLE layoutBox, int[] sortedIndices, List<Column> usedColumns, FutureCancelCallback cancelled, Dictionary<Point, bool> crossings)
        {
            StreetLabelData result = new StreetLabelData();

            // only applicable for line layers
            if (_layer.Type != Shared.LayerType.Line)
            {
                return result;
            }

            if (_mapLayer == null || !(_mapLayer.ActiveRenderer is RendererBase))
            {
                return result;
            }

            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            TestRealloc(false);
            // matches maps a name and endpoint key to the shared list of segments in the group
            // touching it. reverseMatches maps each such list, by reference since List keeps
            // default equality, to every key pointing at it, so keys can be repointed when two
            // groups fuse.
            Dictionary<StreetMatchRecord, List<StreetSatelliteRecord>> matches = new Dictionary<StreetMatchRecord, List<StreetSatelliteRecord>>();
            Dictionary<List<StreetSatelliteRecord>, List<StreetMatchRecord>> reverseMatches = new Dictionary<List<StreetSatelliteRecord>, List<StreetMatchRecord>>();
            // Street names are replaced by small integers so match keys compare an int instead of
            // a string.
            Dictionary<string, int> nameIndex = new Dictionary<string, int>();
            
            int nameIndexCounter = 0;
            int acceptedLabels = 0;
            // Counts objects that produced at least one segment; passing the cap of 10000 ends the
            // method before grouping.
            int maximumNumberOfAcceptedLabels = 10000;

            // Tile walking here works as in GetForcedIndices, but is tested against geoBox without
            // any extension.
            int physicalTileIndex = 0;

            unsafe
            {
                int tileIndex = -1;
                if (_layer.UseTiles_Impl)
                {
                    tileIndex = 0;
                }

                float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
                
                var fonts = GetFonts(skinItem, scale);
                
                // build temporary 
                Shared.RectF[] labels = new Shared.RectF[fonts.Count];
                // One inset rectangle per font set: a pixel-fixed first font of size 10 shrinks
                // layoutBox by 5 on each side. A geo-fixed size is first scaled by the X factor,
                // and an empty set keeps the full layoutBox.
                for (int fontSetIndex = 0; fontSetIndex < fonts.Count; fontSetIndex++)
                {
                    if (fonts[fontSetIndex] == null || fonts[fontSetIndex].Length == 0)
                    {
                        labels[fontSetIndex] = new Shared.RectF(layoutBox);
                    }
                    else
                    {
                        Shared.FontDescription font = fonts[fontSetIndex][0];
                        float width = font.Size;
                        if (font.Fixation == Shared.SizeFixationType.Geo)
                        {
                            width = (float)(width * drawManager.Transformation.XScaleFactor);
                        }
                        labels[fontSetIndex] = new Shared.RectF(layoutBox.Left + width / 2f, layoutBox.Top - width / 2f, layoutBox.Right - width / 2f, layoutBox.Bottom + width / 2f);
                    }
                }


                for (int geoObjIdx = 0; geoObjIdx < _layer.PhysicalObjectCount_Impl; geoObjIdx++)
                {
                    if (geoObjIdx == tileIndex)
                    {
                        Interfaces.RGX_TileDescription tileDescription = new Interfaces.RGX_TileDescription();

                        ((Project)_layer.Project).ReadTo(_layer.GeoIndexBlockOffset, sizeof(Interfaces.RGX_BlockHeader) + sizeof(uint) + (long)physicalTileIndex * sizeof(Interfaces.RGX_TileDescription), &tileDescription, sizeof(Interfaces.RGX_TileDescription), _layer.Key);
                        physicalTileIndex += 1;
                        tileIndex = tileDescription.FirstObjectIndex + tileDescription.ObjectCount;
                        if (!tileDescription.BoundingBox.ToBoundingBox().Overlaps(geoBox))
                        {
                            geoObjIdx = tileIndex - 1;
                            continue;
                        }
                    }
                   
                    if (cancelled())
                    {
                        return result;
                    }

                    if (_layer.IsDeletedOrGrouped_Impl(geoObjIdx)
                         || !IsObjectVisible(geoObjIdx)
                       )
                    {
                        continue;
                    }

                    if (sortedIndices != null && Array.BinarySearch(sortedIndices, geoObjIdx) < 0)
                    {
                        continue;
                    }

                    // Unlike GetForcedIndices, each object's own geo box must also touch geoBox.
                    Interfaces.BoundingBox geoObjectBox = _layer.GetGeoObjectBox_Unsorted_Impl(geoObjIdx);

                    if (!geoBox.Overlaps(geoObjectBox))
                    {
                        continue;
                    }

                    // Only records with visibility bit 0x01 and the OnLine position type take
                    // part; bit 0x02 is carried into the satellite record.
                    lrr = ReadLRR(geoObjIdx, false);
                    //no filters, layer is visible and objectvisible in default mode
                    if ((lrr.Visibility & 0x01) == 0 || lrr.LabelPositionType != (byte)Shared.LabelPositionType.OnLine)
                    {
                        continue;
                    }

                    int lineWidth;
                    int paddingtop;
                    bool isSkinned;
                    string[] text = GetLabelText(usedColumns, geoObjIdx, out lineWidth, out paddingtop, out isSkinned);

                    if (isSkinned)
                    {
                        continue;
                    }

                    // The object's font index picks the inset rectangle passed to
                    // GetStartEndPoints; an out-of-range index uses the full layoutBox.
                    int fontIndex = GetFontIndex(geoObjIdx);

                    Shared.RectF rect;
                    if (fontIndex >= 0 && fontIndex < labels.Length)
                    {
                        rect = labels[fontIndex];
                    }
                    else
                    {
                        rect = new Shared.RectF(layoutBox);
                    }

                    // Becomes true once GetStartEndPoints yields a pair for the object, which
                    // makes the object count towards the label cap.
                    bool foundSomethingIteration = false;

                    // legacy to keep support for stacked ways
                    foreach (KeyValuePair<Shared.PairOf<int>, Shared.PairOf<Point>> startEndPoint in GetStartEndPoints(geoObjIdx, drawManager.Projection, drawManager.Transformation, rect))
                    {
                        List<StreetSatelliteRecord> list = null;

                        string lineText;
                        // Only the first text line names the street; embedded line breaks become
                        // spaces and a null line is treated as an empty name.
                        if (text[0] == null)
                        {
                            lineText = "";
                        }
                        else
                        {
                            lineText = text[0].Replace('\n', ' ');
                        }


                        int nameIdx;
                        if (nameIndex.ContainsKey(lineText))
                        {
                            nameIdx = nameIndex[lineText];
                        }
                        else
                        {
                            // Unseen names get the next free number, so the first name is 0 and
                            // the second 1.
                            nameIdx = nameIndexCounter++;
                            nameIndex[lineText] = nameIdx;
                        }

                        // Two segments join only if both the name index and the pixel endpoint are
                        // equal; the same point under another name stays separate.
                        StreetMatchRecord startRecord = new StreetMatchRecord(nameIdx, startEndPoint.Value[0]);
                        StreetMatchRecord endRecord = new StreetMatchRecord(nameIdx, startEndPoint.Value[1]);
                        StreetSatelliteRecord satelliteRecord = new StreetSatelliteRecord(geoObjIdx, (lrr.Visibility & 0x02) != 0, startEndPoint.Key, startEndPoint.Value);

                        // Four cases: both ends already known, only the start known, only the end
                        // known, or neither.
                        if (matches.ContainsKey(startRecord))
                        {
                            if (matches.ContainsKey(endRecord))
                            {
                                // Both ends belong to different groups, so this segment bridges
                                // them: if group A ends at P and group B starts at Q, the segment
                                // P to Q with the same name leaves one group of A, B and the
                                // segment.
                                if (matches[startRecord] != matches[endRecord])
                                {
                                    // fuse lists
                                    list = matches[startRecord];
                                    List<StreetSatelliteRecord> otherList = matches[endRecord];

                                    list.AddRange(otherList);

                                    // Every key of the absorbed list is repointed at the surviving
                                    // list before the absorbed list's reverse entry is removed, so
                                    // no key refers to a list outside reverseMatches.
                                    foreach (StreetMatchRecord record in reverseMatches[otherList])
                                    {
                                        matches[record] = list;
                                    }
                                    reverseMatches[list].AddRange(reverseMatches[otherList]);
                                    reverseMatches.Remove(otherList);
                                    list.Add(satelliteRecord);
                                }
                                else
                                {
                                    // Both ends already lie in the same group, as when the segment
                                    // closes a loop, so only the segment is added.
                                    list = matches[startRecord];
                                    list.Add(satelliteRecord);
                                }
                            }
                            else
                            {
                                // Only the start matches: the segment extends that group and its
                                // end becomes a new key of the group.
                                list = matches[startRecord];
                                list.Add(satelliteRecord);
                                matches[endRecord] = list;
                                reverseMatches[list].Add(endRecord);
                            }
                        }
                        else if (matches.ContainsKey(endRecord))
                        {
                            list = matches[endRecord];
                            list.Add(satelliteRecord);
                            matches[startRecord] = list;
                            reverseMatches[list].Add(startRecord);
                        }
                        else
                        {
                            // Neither end matches: a new group starts with this segment and both
                            // of its ends as keys.
                            list = new List<StreetSatelliteRecord>();

                            // create new list of records
                            list.Add(satelliteRecord);
                            matches[startRecord] = list;
                            matches[endRecord] = list;
                            List<StreetMatchRecord> reverseArray = new List<StreetMatchRecord>();
                            reverseArray.Add(startRecord);
                            reverseArray.Add(endRecord);
                            reverseMatches[list] = reverseArray;
                        }

                        foundSomethingIteration = true;
                    }
                    if (foundSomethingIteration)
                    {
                        acceptedLabels++;
                        if (acceptedLabels > maximumNumberOfAcceptedLabels)
                        {
                            return result;
                        }
                    }
                } // for all drawable geo objects

                // Each remaining list is one group of same-named connected segments; absorbed
                // lists were removed from reverseMatches, so none is handled twice.
                foreach (List<StreetSatelliteRecord> list in reverseMatches.Keys)
                {
                    list.Sort();
                    // Gathers every segment endpoint of the group; the ends of the final sequences
                    // are removed below, leaving the points where segments join inside a sequence.
                    Dictionary<Point, bool> segmentGroupEndsCounter = new Dictionary<Point, bool>();
                    foreach (StreetSatelliteRecord satellite in list)
                    {
                        segmentGroupEndsCounter[satellite.StartEndPoint[0]] = true;
                        segmentGroupEndsCounter[satellite.StartEndPoint[1]] = true;
                    }

                    Interfaces.IProjection projection = drawManager.Projection;

                    List<Sequence> seqList = CombineSegmentsToSequences(list);

                    MergeSequences(seqList, projection);

                    foreach (Sequence seq in seqList)
                    {
                        segmentGroupEndsCounter.Remove(seq.Start);
                        segmentGroupEndsCounter.Remove(seq.End);
                        // Sequences are turned so that the start has the smaller or equal X
                        // coordinate.
                        if (seq.Start.X > seq.End.X)
                        {
                            seq.Reverse();
                        }

                        StreetLabelData.LineString similarSegment = new StreetLabelData.LineString();
                        similarSegment.ObjectList = new int[seq.Segments.Count];
                        seq.Segments.CopyTo(similarSegment.ObjectList, 0);
                        similarSegment.StartVertexIndex = seq.StartPointIndex;
                        similarSegment.EndVertexIndex = seq.EndPointIndex;

                        // The sequence's Forced flag decides which of the two result lists
                        // receives it.
                        if (seq.Forced)
                        {
                            result.ForcedStreetSegmentGroups.Add(similarSegment);
                        }
                        else
                        {
                            result.UnforcedStreetSegmentGroups.Add(similarSegment);
                        }
                    }

                    // Inner joint points go into crossings: a point already present, from another
                    // group or from the caller, becomes true, a first sighting false.
                    foreach(Point point in segmentGroupEndsCounter.Keys)
                    {
                        if (crossings.ContainsKey(point))
                        {
                            crossings[point] = true;
                        }
                        else
                        {
                            crossings[point] = false;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Calculates the startpoints of the outer parallel paths the river
        /// </summary>
        /// <param name="river">the points of the river geoobj</param>
        /// <param name="forward">a list of point representing one outer path</param>
        /// <param name="backward">the other outer path</param>
        /// <returns>false, if something went wrong</returns>
        static bool DetermineOuterPaths(PointF[] river,
            List<PointF> forward, List<PointF> backward,
            List<Shared.PairOf<int>> correspondingForwardPoints, List<Shared.PairOf<int>> correspondingBackwardPoints)
        {
            // Fewer than two points cannot form two runs.
            if (river.Length < 2)
                return false;

            // Slot 0 holds an empty point because ConvexHull2D works on indices 1 to n; the river
            // starts at index 1.
            PointF[] calculationPoints = new PointF[river.Length + 1];
            calculationPoints[0] = new PointF();
            for (int i = 0; i < river.Length; i++)
            {
                calculationPoints[i + 1] = river[i];
            }
            PointF[] convex_hull = ConvexHull2D(calculationPoints);
            // Each hull point must map back to exactly one river index, so duplicate river points
            // end the method with false.
            Dictionary<PointF, int> riverPointIndex = new Dictionary<PointF, int>();
            for (int i = 0; i < river.Length; i++)
            {
                if (riverPointIndex.ContainsKey(river[i]))
                {
                    return false;
                }
                riverPointIndex.Add(river[i], i);
            }
            // Finds the hull vertices with the smallest and largest river index, the two points
            // where the forward and backward runs meet.
            int min = Int32.MaxValue;
            int max = Int32.MinValue;
            int minIndex = 0;
            int maxIndex = 0;

            for (int i = 0; i < convex_hull.Length; i++)
            {
                if (riverPointIndex.ContainsKey(convex_hull[i]))
                {
                    if (riverPointIndex[convex_hull[i]] < min)
                    {
                        min = riverPointIndex[convex_hull[i]];
                        minIndex = i;
                    }
                    if (riverPointIndex[convex_hull[i]] > max)
                    {
                        max = riverPointIndex[convex_hull[i]];
                        maxIndex = i;
                    }
                }
            }
            // Walks the hull from the min vertex to the max vertex, wrapping at its end, and
            // records pairs of river indices of consecutive hull points. For hull order r0, r3,
            // r5, r2 with min at r0 and max at r5, forward is r0, r3, r5 with pairs (0,3) and
            // (3,5).
            int j = minIndex, prevJ = -1;
            while (true)
            {
                if (j != minIndex)
                {
                    correspondingForwardPoints.Add(new Shared.PairOf<int>(riverPointIndex[convex_hull[prevJ]], riverPointIndex[convex_hull[j]]));
                }

                forward.Add(convex_hull[j]);
                if (j == maxIndex)
                    break;

                prevJ = j;
                if (j == convex_hull.Length - 1)
                {
                    j = 0;
                }
                else
                {
                    j++;
                }

            }
            // The second walk continues from max back to min over the rest of the hull: r5, r2, r0
            // with pairs (5,2) and (2,0) in the example above.
            j = maxIndex;
            prevJ = -1;
            while (true)
            {
                if (j != maxIndex)
                {
                    correspondingBackwardPoints.Add(new Shared.PairOf<int>(riverPointIndex[convex_hull[prevJ]], riverPointIndex[convex_hull[j]]));
                }

                backward.Add(convex_hull[j]);
                if (j == minIndex)
                    break;

                prevJ = j;
                if (j == convex_hull.Length - 1)
                {
                    j = 0;
                }
                else
                {
                    j++;
                }

            }
            // Reversal makes backward run from min to max like forward, giving r0, r2, r5; only
            // the pair order is reversed, so the pairs read (2,0) then (5,2).
            backward.Reverse();
            correspondingBackwardPoints.Reverse();
            return true;
        }

        /// <summary>
        /// Selects the better path to label the river
        /// </summary>
        /// <param name="rightOrLeft1">is the first outer path at its farhest point to the right or left  false: left s true: right</param>
        /// <param name="rightOrLeft2">it refers to the second outer path</param>
        /// <param name="forward">the first outer path</param>
        /// <param name="backward">the second outer path</param>
        /// <returns>if true - the first path is the better path, else the second is</returns>
        bool ChoosePreferredRun(ref bool rightOrLeft1, ref bool rightOrLeft2, ref List<System.Drawing.PointF> forward, ref List<System.Drawing.PointF> backward)
        {
            // Finds the interior point of the forward run farthest from the chord between its
            // first and last point and records on which side that point lies.
            float maxDist1 = Single.NegativeInfinity;
            for (int i = 1; i < forward.Count - 1; i++)
            {
                float s = DistanceToLine(forward[0], forward[forward.Count - 1], forward[i]);
                if (maxDist1 < s)
                {
                    if (RightOrLeftToLine(forward[0], forward[forward.Count - 1], forward[i]))
                        rightOrLeft1 = true;
                    else
                        rightOrLeft1 = false;

                    maxDist1 = s;
                }
            }

            float maxDist2 = Single.NegativeInfinity;
            for (int i = 1; i < backward.Count - 1; i++)
            {
                float s = DistanceToLine(backward[0], backward[backward.Count - 1], backward[i]);
                if (maxDist2 < s)
                {
                    if (RightOrLeftToLine(backward[0], backward[backward.Count - 1], backward[i]))
                        rightOrLeft2 = true;
                    else
                        rightOrLeft2 = false;

                    maxDist2 = s;
                }
            }
            // A two-point run has no interior point, so its distance stays negative infinity and
            // its side is set opposite to the other run's side.
            if (forward.Count == 2)
                rightOrLeft1 = !rightOrLeft2;

            if (backward.Count == 2)
                rightOrLeft2 = !rightOrLeft1;

            // When both runs are bare chords the sides are fixed: forward right, backward left.
            if (forward.Count == 2 && backward.Count == 2)
            {
                rightOrLeft1 = true;
                rightOrLeft2 = false;
            }

            // The run with the larger bulge wins; equal distances, including two negative
            // infinities, prefer the forward run.
            if (maxDist2 > maxDist1)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the distance between a point a to the straight line from x to y
        /// 
        /// Source: <http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html/>
        /// </summary>
        /// <param name="p">1. point of the line</param>
        /// <param name="q">2. point of the line</param>
        /// <param name="a">point to calculate the distance</param>
        /// <returns>the distance between a and the straight line from x to y</returns>
        private float DistanceToLine(PointF p, PointF q, PointF a)
        {
            /**
              *        | (x2 - x1) (y1 - y0) - (x1 - x0) (y2 - y1) |
              *   d  = --------------------------------------------
              *           sqrt( (x2 - x1)^2 + (y2 - y1)^2 )
              *
              */
            double num = Math.Abs((q.X - p.X) * (p.Y - a.Y) - (p.X - a.X) * (q.Y - p.Y));
            // The numerator is the absolute cross product and the denominator the chord length.
            // For p (0,0), q (4,0) and a (1,3): 12 / 4 = 3. When p equals q the division is by
            // zero and yields infinity or NaN.
            double xDiff = p.X - q.X;
            double yDiff = p.Y - q.Y;
            double denom = Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
            return (float)(num / denom);
        }

        /// <summary>
        /// Computes the side the point p3 lies on in relation to the straight line from p1 to p2.
        /// Source: <http://www-h.eng.cam.ac.uk/help/tpl/graphics/think3d/source.html/>
        /// </summary>
        /// <param name="p1">1. point of the line</param>
        /// <param name="p2">2. point of the line</param>
        /// <param name="p3">point which side to compute</param>
        /// <returns>true, if p3 lies on the right side of the line, false if it lies on the left</returns>
        private static bool RightOrLeftToLine(PointF p1, PointF p2, PointF p3)
        {
            ///based on http://www-h.eng.cam.ac.uk/help/tpl/graphics/think3d/source.html
            bool rightOrLeft;
            float x1 = p1.X;
            float y1 = p1.Y;
            float x2 = p2.X;
            float y2 = p2.Y;
            float x3 = p3.X;
            float y3 = p3.Y;
            // value is the signed area term (x2 - x1)(y3 - y1) - (y2 - y1)(x3 - x1) written out.
            // For p1 (0,0), p2 (1,0) and p3 (0,1) it is 1, so false; with Y growing upward that is
            // the left side.
            float value = (x3) * y1 + x1 * y2 + (x2) * y3 - (x3) * y2 - (y3) * x1 - (x2) * y1;
            // Points on the line are counted as right, the same as a negative value.
            if (value == 0)
            {
                ///p3 is lined on the straight line form p1 to p2
                rightOrLeft = true;
            }
            else if (value < 0)
            {
                /// p3 is on the "right" side of the line 
                rightOrLeft = true;
            }
            else
            {
                ///p3 is on the "left" side
                rightOrLeft = false;
            }
            return rightOrLeft;
        }


        /// <summary>
        /// Computes the angle of the direction vector of the line going through p1 and p2
        /// </summary>
        /// <param name="p1">1. point of the line</param>
        /// <param name="p2">2. point of the line</param>
        /// <returns>the angle of the direction vector of the line going through p1 and p2</returns>
        static private float theta(PointF p1, PointF p2)
        {
            // Pseudo-angle from 0 to 360 that grows with the true direction angle without
            // trigonometry. dx 1, dy 1 gives 0.5 times 90 = 45; dx -1, dy 0 gives 180; dx 0, dy -1
            // gives (4 - 1) times 90 = 270.
            float dx = p2.X - p1.X, ax = Math.Abs(dx);
            float dy = p2.Y - p1.Y, ay = Math.Abs(dy);
            // Equal points give 0, so the pivot compared with itself sorts first.
            float t = (ax + ay == 0) ? 0 : (float)dy / (ax + ay);
            if (dx < 0)
            {
                t = 2 - t;
            }
            else if (dy < 0)
            {
                t = 4 + t;
            }
            return t * 90.0f;
        }

        /// <summary>
        /// Computes the convex hull of p
        /// </summary>
        /// <param name="p">points between to compute its convex hull</param>
        /// <returns>a list o points containing the convex hull</returns>
        static private PointF[] ConvexHull2D(PointF[] p)
        {
            ///remove collinear points;
            if (p.Length > 2)
            {
                // Stays null unless some interior point survives; then it starts with the first
                // and last point and each kept point is inserted before the last.
                List<PointF> collinearFreeP = null;
                for (int i = 1; i < p.Length - 1; i++)
                {
                    float a = p[i].X - p[i - 1].X;
                    float b = p[i].Y - p[i - 1].Y;
                    // A point is dropped if it repeats the previous one, or if it continues a
                    // horizontal, vertical or equal-slope run from the previous point to the next.
                    // Slopes are compared as ratios of the following step to the preceding one.
                    if (a == 0 && b == 0)
                        continue;

                    if (b == 0 && p[i + 1].Y - p[i].Y == 0)
                        continue;

                    if (a == 0 && p[i + 1].X - p[i].X == 0)
                        continue;

                    if (a != 0 && b != 0 && (p[i + 1].Y - p[i].Y) / b == (p[i + 1].X - p[i].X) / a)
                    {
                        continue;
                    }
                    if (collinearFreeP == null)
                    {
                        collinearFreeP = new List<PointF>();
                        collinearFreeP.Add(p[0]);
                        collinearFreeP.Add(p[p.Length - 1]);
                    }
                    collinearFreeP.Insert(collinearFreeP.Count - 1, p[i]);
                }
                // If no interior point was kept, the input array is used unchanged.
                if (collinearFreeP != null)
                {
                    p = collinearFreeP.ToArray();
                }
            }
            // n counts the real points, since slot 0 is ignored; with three or fewer they are
            // returned in their current order without a hull.
            int n = p.Length - 1;
            if (n <= 3)
            {
                ///Do not compute the convex hull because we have only four or less points
                PointF[] returnPoints = new PointF[n];
                Array.Copy(p, 1, returnPoints, 0, n);
                return returnPoints;
            }
            int minPt = 1;

            // The pivot is the point with the smallest Y; among equal smallest Y values the one
            // with the largest X wins.
            for (int i = 2; i <= n; i++)
            {
                ///minimum y coordinate
                if (p[i].Y < p[minPt].Y)
                    minPt = i;
            }

            for (int i = 1; i <= n; i++)
            {
                if (p[i].Y == p[minPt].Y && p[i].X > p[minPt].X)
                    minPt = i;
            }
            // The pivot moves to slot 1, and its angle to itself is 0, so it stays first after the
            // angle sort.
            PointF swap1 = p[1]; p[1] = p[minPt]; p[minPt] = swap1;

            float[] angles = new float[n + 1];

            for (int i = 1; i <= n; i++)
                angles[i] = theta(p[1], p[i]);

            // Sorts p[1..n] by angle around the pivot, moving the points together with their keys.
            Array.Sort(angles, p, 1, n);


            ///simple ConvexHull2D
            p[0] = p[n];

            // The first three sorted points start as the hull; every later point pops kept points
            // while CounterClockwise returns zero or more, then is swapped into slot M.
            int M = 3;
            for (int i = 4; i <= n; i++)
            {
                while (CounterClockwise(p[M], p[M - 1], p[i]) >= 0)
                {
                    // When only the pivot remains the points are collinear, so the scan moves on
                    // to the next point, stopping at the last.
                    if (M > 1)
                        M--;
                    else                           // all points are collinear
                        if (i == n)
                        break;
                    else
                        i++;
                }
                M++;
                swap1 = p[M];
                p[M] = p[i];
                p[i] = swap1;
            }
            // The hull is p[1..M], starting at the pivot.
            PointF[] ret = new PointF[M];
            Array.Copy(p, 1, ret, 0, M);
            return ret;
        }

        /// <summary>
        /// Computes the length of the line defined by the points [start, start + 1, .., end]
        /// </summary>
        /// <param name="controlPoints">the points defining the spline</param>
        /// <param name="start">start index</param>
        /// <param name="end">end index</param>
        /// <returns>the length</returns>
        float LinearSplineLength(PointF[] controlPoints, int start, int end)
        {
            float length = 0;
            // An empty or reversed range has length 0.
            if (start >= end)
            {
                return 0;
            }
            // Sums the straight segment lengths from start to end: for points (0,0), (3,4), (3,10)
            // with start 0 and end 2, 5 + 6 = 11. The index wraps from the last point to 0.
            for (int i = start; ; i = (i != controlPoints.Length - 1) ? i + 1 : 0)
            {
                int j = (i != controlPoints.Length - 1) ? i + 1 : 0;
                float deltaX = (float)(controlPoints[j].X - controlPoints[i].X);
                float deltaY = (float)(controlPoints[j].Y - controlPoints[i].Y);
                length += (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                if (j == end)
                {
                    return length;
                }
            }
        }

        #endregion subroutines

    }
}
