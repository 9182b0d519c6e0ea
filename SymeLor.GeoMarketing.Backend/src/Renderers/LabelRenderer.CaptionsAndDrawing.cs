/*
 * Lays out and draws map labels. Draw(sortedIndices) merges GetLocalOverlapData over every overlap
 * tile and hands the result to Draw(mlod), which sets up pens and fonts, draws the stored free
 * labels, and then culls and draws formatted text for each index the overlap data lists.
 * GetLocalOverlapData runs GetOverlapData once per force mode, and all three passes share one
 * overlap index. WriteCaption places single characters along a polyline and smooths them through
 * SmoothLabel, AverageAngles and SmoothPoint. It keeps the caption only if no character box hits
 * the shared overlap index, and it registers accepted captions in that index and in a FreeLabel
 * list. GetLabelText builds the text lines and the line and width counts that size the culling
 * box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class LabelRenderer : IBackendRenderer
    {
        /// <summary>
        /// Places each character of charList on the polyline between distances lengthOfPartsBefore
        /// and lengthOfPartsBefore + totalTextWidth. characterCenters[j] is the offset of character
        /// j from the text start, and points[k] is the start of segment k. Returns true after
        /// recording the caption. Returns false when smoothing fails or any character box overlaps
        /// overlapData; in that case neither index nor drawnLabels is touched. The whole span must
        /// lie on the path, or the segment scans run past the arrays.
        /// </summary>
        bool WriteCaption(DrawManager dm, char[] charList, int fontIndex, FontDescription layoutFont, float totalTextWidth, double lengthOfPartsBefore,
            double partLength, float[] characterCenters, PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData,
            List<MapLayerOverlapData.FreeLabel> drawnLabels)
        {
            double curLen = lengthOfPartsBefore;
            double partLenSum = 0;
            // Starts at -1 so that curSegment + 1 is always the segment under test, while
            // partLenSum holds the total length of the segments before it.
            int curSegment = -1;

            // search for start segment position
            while (partLenSum + segments[curSegment + 1].Length < curLen)
            {
                curSegment++;
                partLenSum += segments[curSegment].Length;
            }

            // Unit direction of the segment holding the start, used to step the remaining distance
            // curLen - partLenSum from that segment's first point.
            VectorF line = new VectorF(
            (float)segments[curSegment + 1].dx,
            (float)segments[curSegment + 1].dy);
            line = new VectorF(
                line.x / EuklidNorm(line),
                line.y / EuklidNorm(line));

            PointF start = new PointF((float)(points[curSegment + 1].X + line.x * (curLen - partLenSum)),
                (float)(points[curSegment + 1].Y + line.y * (curLen - partLenSum)));

            // search for end segment position
            while (partLenSum + segments[curSegment + 1].Length < curLen + totalTextWidth)
            {
                curSegment++;
                partLenSum += segments[curSegment].Length;
            }

            line = new VectorF(
            (float)segments[curSegment + 1].dx,
            (float)segments[curSegment + 1].dy);
            line = new VectorF(
                line.x / EuklidNorm(line),
                line.y / EuklidNorm(line));

            {

                // The end point only serves to decide the reading direction below.
                PointF end = new PointF((float)(points[curSegment + 1].X + line.x * (curLen + totalTextWidth - partLenSum)),
                (float)(points[curSegment + 1].Y + line.y * (curLen + totalTextWidth - partLenSum)));

                DrawElement[] drawList = new DrawElement[charList.Length];
                float startAngle = Angle(start, end);
                // When the start lies right of the end, the text is placed from the far end
                // backwards. Character j sits at curLen + totalTextWidth - characterCenters[j] and
                // every angle is turned by 180 degrees, so the first character sits at the
                // left-hand end.
                if (start.X > end.X)
                {
                    // The scan restarts at segment 0 and then only moves forward, which relies on
                    // the character positions growing from one iteration to the next.
                    partLenSum = 0;
                    curSegment = 0;
                    for (int j = charList.Length - 1; j >= 0; j--)
                    {
                        double curCharacterGeoPosition = curLen + totalTextWidth - characterCenters[j];
                        if (partLenSum < curCharacterGeoPosition)
                        {
                            // Overshoots into the segment after the position and then steps back
                            // one, leaving curSegment on the segment that holds the position and
                            // partLenSum at its start. With lengths 10 and 20, a position of 10 or
                            // one less than EPSILON past it stays at the end of segment 0.
                            while (partLenSum < curCharacterGeoPosition - EPSILON)
                            {
                                partLenSum += segments[curSegment].Length;
                                curSegment++;
                            }
                            curSegment--;
                            partLenSum -= segments[curSegment].Length;
                        }

                        line = new VectorF(
                            (float)segments[curSegment].dx,
                            (float)segments[curSegment].dy);
                        line = new VectorF(
                            line.x / EuklidNorm(line),
                            line.y / EuklidNorm(line));

                        PointF curPos = new PointF((float)(points[curSegment].X + line.x * (curCharacterGeoPosition - partLenSum)),
                            (float)(points[curSegment].Y + line.y * (curCharacterGeoPosition - partLenSum)));
                        // dy is negated, so the angle in degrees is measured with y pointing up,
                        // in the range -180 to 180.
                        float angle = (float)(Math.Atan2(-segments[curSegment].dy, segments[curSegment].dx) * 180.0 / Math.PI);
                        // Turns the direction around while staying inside -180 to 180. Example: dx
                        // = -1, dy = 0 gives 180, which becomes 0. dx = -1, dy = -1 gives 135,
                        // which becomes -45.
                        if (angle < 0)
                        {
                            angle += 180.0f;
                        }
                        else
                        {
                            angle -= 180.0f;
                        }
                        DrawElement drawElem = new DrawElement(charList[j], curPos, angle);
                        drawList[j] = drawElem;
                    }
                }
                else
                {
                    curSegment = 0;
                    partLenSum = 0;
                    for (int j = 0; j < charList.Length; j++)
                    {
                        double curCharacterGeoPosition = curLen + characterCenters[j];
                        if (partLenSum < curCharacterGeoPosition)
                        {
                            while (partLenSum < curCharacterGeoPosition - EPSILON)
                            {
                                partLenSum += segments[curSegment].Length;
                                curSegment++;
                            }
                            curSegment--;
                            partLenSum -= segments[curSegment].Length;
                        }

                        line = new VectorF(
                            (float)segments[curSegment].dx,
                            (float)segments[curSegment].dy);
                        line = new VectorF(
                            line.x / EuklidNorm(line),
                            line.y / EuklidNorm(line));

                        PointF curPos = new PointF((float)(points[curSegment].X + line.x * (curCharacterGeoPosition - partLenSum)),
                            (float)(points[curSegment].Y + line.y * (curCharacterGeoPosition - partLenSum)));
                        // Forward direction: the segment angle is used as is.
                        float angle = (float)(Math.Atan2(-segments[curSegment].dy, segments[curSegment].dx) * 180.0 / Math.PI);

                        DrawElement drawElem = new DrawElement(charList[j], curPos, angle);
                        drawList[j] = drawElem;
                    }
                }
                RECTANGLE[] boxes = new RECTANGLE[drawList.Length];
                // SmoothLabel rewrites the positions and angles in drawList, so the boxes below
                // are measured on the smoothed layout. It returns false if neighbouring characters
                // turn by more than MAX_ANGLE.
                if (SmoothLabel(drawList))
                {
                    for (int j = 0; j < drawList.Length; j++)
                    {
                        // One box per character, centred on its position and rotated by its angle.
                        // A single overlap rejects the whole caption before anything is recorded.
                        RectF labelBoundingBoxF = DrawManager.GetLayoutTextBoundingRect(drawList[j].Position, drawList[j].Angle, drawList[j].Character.ToString(), ContentAlignment.MiddleCenter, layoutFont);
                        RECTANGLE labelBoundingBox = new RECTANGLE(labelBoundingBoxF);
                        if (overlapData.OverlapsAny(labelBoundingBox))
                        {
                            return false;
                        }
                        boxes[j] = labelBoundingBox;
                    }
                    // Always 1. The first and last characters are treated as padding: they are
                    // tested for overlap and give the label's start and end points, but they are
                    // not stored or registered.
                    int spaceSize = " ".Length;

                    Point labelStart = PointFToPoint(drawList[spaceSize - 1].Position);
                    Point labelEnd = PointFToPoint(drawList[drawList.Length - spaceSize].Position);

                    Point[] drawCharPositions = new Point[drawList.Length - 2 * spaceSize];
                    float[] drawCharAngles = new float[drawList.Length - 2 * spaceSize];

                    // Only the inner characters' boxes go into overlapData and borderOverlapData,
                    // so later captions may overlap the padding. charList needs at least two
                    // characters, or these arrays get a negative size.
                    for (int j = spaceSize; j < drawList.Length - spaceSize; j++)
                    {
                        drawCharPositions[j - spaceSize] = PointFToPoint(drawList[j].Position);
                        drawCharAngles[j - spaceSize] = drawList[j].Angle;

                        overlapData.Add(boxes[j], true);
                        borderOverlapData.Add(boxes[j], true);
                    }

                    char[] drawnChars = new char[charList.Length - 2 * spaceSize];
                    Array.Copy(charList, spaceSize, drawnChars, 0, drawnChars.Length);

                    // Stores the accepted caption with its font slot, padding end points, and the
                    // rounded positions and angles of the drawn characters.
                    drawnLabels.Add(new MapLayerOverlapData.FreeLabel(drawnChars, fontIndex, labelStart, labelEnd, drawCharPositions, drawCharAngles));
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Walks consecutive point triples and compares the direction of each step with the next.
        /// Returns false if any single turn exceeds MAX_ANGLE, or if the summed turns divided by
        /// length exceed MAX_CURVATURE. Example: (0,0), (10,0), (20,10) turns by 45 degrees.
        /// </summary>
        static bool AllowedAmountOfCurvature(PointF[] points, float length)
        {
            float sum = 0;
            for (int i = 0; i < points.Length - 2; i++)
            {
                float angle1 = Angle(points[i], points[i + 1]);
                float angle2 = Angle(points[i + 1], points[i + 2]);

                float angle = AngleDifference(angle1, angle2);
                if (angle > MAX_ANGLE) return false;
                sum += angle;
            }
            sum /= length;
            if (sum > MAX_CURVATURE) return false;


            return true;
        }

        /// <summary>
        /// Absolute difference of two angles in degrees, folded into 0..180 so the shorter way
        /// round counts. Example: 170 and -170 differ by 340, which folds to 20.
        /// </summary>
        static float AngleDifference(float angle1, float angle2)
        {
            float angle;
            if (angle1 >= angle2)
                angle = angle1 - angle2;
            else
                angle = angle2 - angle1;
            if (angle > 180)
                angle = 360 - angle;
            return angle;
        }

        /// <summary>
        /// Flattens the jagged lists into one sequence so smoothing runs across the boundaries
        /// between the inner lists, then writes the results back in the same order.
        /// </summary>
        static bool SmoothLabel(DrawElement[][] drawList)
        {
            int l = 0;
            for (int i = 0; i < drawList.Length; i++)
            {
                l += drawList[i].Length;
            }
            DrawElement[] linearDrawList = new DrawElement[l];
            l = 0;
            for (int j = 0; j < drawList.Length; j++)
            {
                for (int i = 0; i < drawList[j].Length; i++)
                {
                    linearDrawList[l] = drawList[j][i];
                    l++;
                }
            }

            // The single-list version fails before it writes anything, so on false the jagged
            // lists keep their original elements.
            if (SmoothLabel(linearDrawList))
            {
                l = 0;
                for (int j = 0; j < drawList.Length; j++)
                {
                    for (int i = 0; i < drawList[j].Length; i++)
                    {
                        drawList[j][i] = linearDrawList[l];
                        l++;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects the label if any neighbouring pair of angles differs by more than MAX_ANGLE,
        /// then smooths the angles and positions in place. Lists shorter than three pass through
        /// unchanged once the angle check succeeds.
        /// </summary>
        static bool SmoothLabel(DrawElement[] drawList)
        {
            // check the maximum curvature
            float sum = 0;
            for (int i = 0; i < drawList.Length - 1; i++)
            {
                float angle = AngleDifference(drawList[i].Angle, drawList[i + 1].Angle);
                if (angle > MAX_ANGLE) return false;
                sum += angle;
            }
            sum /= drawList.Length;

            if (drawList.Length < 3) return true;

            // calculate new angles


            float[] newAngles = new float[drawList.Length];

            // End angles lean toward their neighbour with weights 5/8 and 3/8. Example: angles 0
            // and 8 give a = 4, b = 2 and a new first angle of 3.
            float a = AverageAngles(drawList[0].Angle, drawList[1].Angle);
            float b = AverageAngles(a, drawList[0].Angle);
            newAngles[0] = AverageAngles(a, b);

            a = AverageAngles(drawList[drawList.Length - 1].Angle, drawList[drawList.Length - 2].Angle);
            b = AverageAngles(a, drawList[drawList.Length - 1].Angle);
            newAngles[newAngles.Length - 1] = AverageAngles(a, b);

            // Each inner angle becomes half its own value plus a quarter of each neighbour, using
            // the shorter arc each time.
            for (int i = 1; i < newAngles.Length - 1; i++)
            {
                newAngles[i] = AverageAngles(drawList[i].Angle, AverageAngles(drawList[i - 1].Angle, drawList[i + 1].Angle));
            }

            // All new angles are computed before any is written, so every average reads original
            // neighbour angles, not ones already smoothed.
            for (int i = 0; i < newAngles.Length; i++)
            {
                drawList[i].Angle = newAngles[i];
            }



            // calculate new positions
            PointF[] newPositions = new PointF[drawList.Length];

            // The smoothed positions in newPositions are written back into drawList below.
            for (int i = 1; i < drawList.Length - 1; i++)
            {
                // Each inner slot gets SmoothPoint of the three positions around it with weight
                // 0.5. The results go into a separate buffer, so later slots still read unsmoothed
                // positions.
                newPositions[i] = SmoothPoint(drawList[i - 1].Position, drawList[i].Position, drawList[i + 1].Position, 0.5f);
            }

            // The first character is pulled toward the line through the next two characters, by
            // OUTER_MARGIN_SMOOTH_FACTOR. The last character is handled the same way with the two
            // characters before it.
            newPositions[0] = SmoothPoint(
                    drawList[0].Position, drawList[1].Position, drawList[2].Position, OUTER_MARGIN_SMOOTH_FACTOR);

            newPositions[drawList.Length - 1] = SmoothPoint(
                    drawList[drawList.Length - 1].Position, drawList[drawList.Length - 3].Position, drawList[drawList.Length - 2].Position, OUTER_MARGIN_SMOOTH_FACTOR);

            for (int i = 0; i < drawList.Length; i++)
            {
                // Rebuilds each element with its smoothed position and the angle already set
                // above.
                drawList[i] = new DrawElement(drawList[i].Character, newPositions[i], drawList[i].Angle);
            }

            return true;
        }

        /// <summary>
        /// Projects point onto the line through leftPoint and rightPoint, then blends the point
        /// toward that foot by neighbourWeight. Example: left (0,0), right (10,10), point (0,10)
        /// gives the foot (5,5), and weight 0.5 gives (2.5,7.5).
        /// </summary>
        static PointF SmoothPoint(PointF point, PointF leftPoint, PointF rightPoint, float neighbourWeight)
        {
            float x1 = leftPoint.X;
            float x2 = point.X;
            float x3 = rightPoint.X;
            float y1 = leftPoint.Y;
            float y2 = point.Y;
            float y3 = rightPoint.Y;

            float denominatorT = y3 - y1;
            float denominatorA = x1 - x3;

            // Both differences are divisors below. A horizontal or vertical line through the
            // neighbours therefore leaves the point unchanged.
            if ((denominatorT == 0) || (denominatorA == 0))
            {
                return point;
            }

            // Rearranges to t = ((x2 - x1)(x3 - x1) + (y2 - y1)(y3 - y1)) / |right - left|², the
            // projection parameter along the line from left to right.
            double t = (y1 - y2 - (x1 - x2) * (x1 - x3) / (y3 - y1)) *
                ((y3 - y1) / ((y1 - y3) * (y3 - y1) + (x3 - x1) * (x1 - x3)));



            double xp = x1 + t * (x3 - x1);
            double yp = y1 + t * (y3 - y1);

            // Weight 0 keeps the point and weight 1 moves it onto the line.
            float newX = (float)(point.X * (1f - neighbourWeight) + xp * neighbourWeight);
            float newY = (float)(point.Y * (1f - neighbourWeight) + yp * neighbourWeight);

            PointF smoothedPoint = new PointF(newX, newY);

            return smoothedPoint;
        }

        /// <summary>
        /// Straight-line distance between two integer points, computed in float.
        /// </summary>
        public static float MeasureLength(Point point1, Point point2)
        {
            float dx = point2.X - point1.X;
            float dy = point2.Y - point1.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Mean of two angles along the shorter arc, with the result kept at most 180. Example: 170
        /// and -170 give a difference of 20 and a result of 180. When they are exactly 180 apart,
        /// the else branch returns angle2 + 90.
        /// </summary>
        static float AverageAngles(float angle1, float angle2)
        {
            float angleDif = angle2 - angle1;
            if (angleDif < 0) angleDif += 360;
            float result;
            if (angleDif < 180)
                result = angle1 + 0.5f * angleDif;
            else
                result = angle2 + 0.5f * (360 - angleDif);
            if (result > 180)
            {
                result -= 360;
            }
            return result;
        }

        /// <summary>
        /// Direction from point1 to point2 in degrees, in -180..180. Unlike the per-character
        /// angles in WriteCaption, y is not negated here.
        /// </summary>
        static float Angle(PointF point1, PointF point2)
        {
            float dx = point2.X - point1.X;
            float dy = point2.Y - point1.Y;
            return (float)(Math.Atan2(dy, dx) * 180.0 / Math.PI);
        }

        #region IBackendRenderer Member

        /// <summary>
        /// Collects overlap data for every tile covering the part of the map rectangle inside the
        /// internal layout clip, passing sortedIndices through, then draws with the merged result.
        /// </summary>
        public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
        {

            MapLayerOverlapData olData = new MapLayerOverlapData();

            foreach (var tile in DrawCache.GetOverlapTiles(drawManager.Projection, drawManager.Transformation, new RectF(drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip()))))
            {
                // Each tile's layout rectangle is transformed back and unprojected, so
                // GetLocalOverlapData receives both the geographic and the layout extent.
                BoundingBox tileBox = drawManager.Projection.Unproject(drawManager.Transformation.ApplyBackward(new RectF(tile), true));
                var tileData = GetLocalOverlapData(drawManager, (MapItem)drawManager.SkinItem, tileBox, tile, sortedIndices);
                olData.Merge(tileData);
            }

            Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, olData);
        }

        /// <summary>
        /// Sets up pens and fonts, draws the free labels from mlod, then draws the text of each
        /// object mlod lists as drawn, after culling it against the map and clip. A null mlod is
        /// computed here from the tiles without index ordering.
        /// </summary>
        public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance,MapLayerOverlapData mlod)
        {

            _owner.ReadLock();
            _layer.ReadLock();

            TestRealloc(false);
            // Without label columns there is no text, so nothing is set up or drawn.
            List<Column> usedColumns = GetUsedColumns();

            if (usedColumns.Count == 0)
            {
                return;
            }

            // Pen slots follow the order of _pens; a record's LinePenIndex refers to these slots.
            drawManager.InitPens(_pens.Count);
            for (int cnt = 0; cnt < _pens.Count; cnt++)
            {
                drawManager.SetupPen(cnt, _pens[cnt]);
            }


            IProjection projection = drawManager.Projection;
            Transformation trans = drawManager.Transformation;
            LayoutDisplayContext ldc = drawManager.LDC;
            IMapItem mapItem = drawManager.SkinItem;

            // determine font initialization
            float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, mapItem, _mapLayer);
            IList<FontDescription[]> fonts = GetFonts((MapItem)mapItem, scale);
            int maxAdditionalFontSize = 0;

            // The slot count assumes every font array has fonts[0].Length entries, matching the
            // slot index j * fonts[0].Length + i used below.
            if (fonts.Count > 0 && fonts[0].Length > 0)
                drawManager.InitFonts(fonts.Count * fonts[0].Length);
            else
                drawManager.InitFonts(0);

            // When no fonts are found, a default set is installed and read again; the slot count
            // is then set again from the new list.
            if (fonts.Count == 0 || fonts[0] == null || fonts[0].Length == 0)
            {
                // The default font array is installed only when the first query returns nothing
                // usable, and the fonts are read again from it.
                SetDefaultFontArray();
                fonts = GetFonts((MapItem)mapItem, scale);
                if (fonts.Count > 0 && fonts[0] != null && fonts[0].Length > 0)
                    drawManager.InitFonts(fonts.Count * fonts[0].Length);
            }

            for (int j = 0; j < fonts.Count; j++)
            {
                FontDescription[] fontAttachments = new FontDescription[fonts[j].Length];
                for (int i = 0; i < fontAttachments.Length; i++)
                {
                    fontAttachments[i] = fonts[j][i];
                }

                for (int i = 0; i < fontAttachments.Length; ++i)
                {
                    // calculate font size of ith attachment
                    int fontSize = (int)Math.Ceiling(fontAttachments[i].Size);

                    // scale only this fonts, with fixed layout size
                    if (fontAttachments[i].Fixation == SizeFixationType.Geo)
                    {
                        // Geo-fixed sizes follow the larger of the two transformation scale
                        // factors. Example: size 10.2 becomes 11, and a factor of 1.5 then gives
                        // 17.
                        fontSize = (int)Math.Ceiling(Math.Max(trans.XScaleFactor, trans.YScaleFactor) * fontSize);
                    }

                    // the actual font size, if its fixed in layout size entity
                    // or it was scaled as layout size entity, but with 0 value
                    if (fontAttachments[i].Fixation == SizeFixationType.Geo ||
                        fontAttachments[i].Fixation == SizeFixationType.Layout)
                    {
                        // Converts the layout size to clip-box pixels and takes the larger side.
                        // Sizes with any other fixation keep their rounded-up value.
                        Size clipSize = new Size(fontSize, fontSize);
                        clipSize = ldc.FromLayoutToClipBoxPixel(clipSize);
                        fontSize = Math.Max(clipSize.Width, clipSize.Height);
                    }

                    // The largest pixel size of all fonts sizes the conservative culling box for
                    // each label below.
                    maxAdditionalFontSize = Math.Max(maxAdditionalFontSize, fontSize);

                    drawManager.SetupFont(j * fonts[0].Length + i, fontAttachments[i]);
                }
            }

            drawManager.LayerType = LayerType.ThematicLayer;

            // The computed data is used only for this call.
            if (mlod == null)
            {
                mlod = new MapLayerOverlapData();
                foreach (var tile in DrawCache.GetOverlapTiles(drawManager.Projection, drawManager.Transformation, new RectF(drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip()))))
                {
                    BoundingBox tileBox = drawManager.Projection.Unproject(drawManager.Transformation.ApplyBackward(new RectF(tile), true));
                    var tileData = GetLocalOverlapData(drawManager, (MapItem)drawManager.SkinItem, tileBox, tile, null);
                    mlod.Merge(tileData);
                }
            }

            {
                RGX_LabelRendererRecord rgx = new RGX_LabelRendererRecord();

                CacheManager cacheManager = Backend.CacheManager;


                // Anchor points and label permission come from the map layer's active renderer, or
                // from the layer's default renderer when there is no map layer.
                IBackendRenderer bRenderer = null;
                if (_mapLayer != null)
                {
                    bRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
                }
                else
                {
                    bRenderer = (IBackendRenderer)_layer.DefaultRenderer;
                }

                RECTANGLE intClip = drawManager.GetInternalLayoutClip();
                RECTANGLE clipInts = ldc.FromLayoutToClipBoxPixel(intClip);

                // Unbounded when there is no map layer. Otherwise the map clip rectangle is
                // widened by its own width and height on every side. Example: left 100 and right
                // 300 become -100 and 500.
                RECTANGLE mapBoundingBox = new RECTANGLE(int.MinValue, int.MinValue, int.MaxValue, int.MaxValue);

                if (_mapLayer != null)
                {
                    RECTANGLE mapClipRect = ldc.FromLayoutToClipBoxPixel(drawManager.EffectiveMapRectangle);
                    mapBoundingBox.Left = mapClipRect.Left - mapClipRect.AbsWidth;
                    mapBoundingBox.Right = mapClipRect.Right + mapClipRect.AbsWidth;
                    mapBoundingBox.Top = mapClipRect.Top - mapClipRect.AbsHeight;
                    mapBoundingBox.Bottom = mapClipRect.Bottom + mapClipRect.AbsHeight;
                }

                // immediately draw free labels
                if (mlod != null && mlod.FreeLabels != null)
                {
                    // Free labels stored in the overlap data are drawn before any per-object text.
                    foreach (var ft in mlod.FreeLabels)
                    {
                        ft.Draw(drawManager, dmBuffer);
                    }
                }

                // Only indices the overlap data marked as drawn get text. Each one is checked
                // again for deletion, visibility and cancellation.
                if (mlod != null && mlod.DrawnIndices != null)
                foreach (int idx in mlod.DrawnIndices)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(idx)) continue;

                    if (!this.IsObjectVisible(idx)) continue;

                    drawManager.ClearObject(dmBuffer);

                    if (drawManager.Cancelled)
                    {
                        return;
                    }

                    // no probability culling here, at least not on per object-basis

                    rgx = ReadLRR(idx, false);

                    // no need to continue if the LabelPositionType is manual
                    if (rgx.LabelPositionType == (int)LabelPositionType.OnLine) continue;

                    // Objects whose visibility flags lack the OverlapControl bit are skipped.
                    if ((rgx.Visibility & (int)LabelVisibility.OverlapControl) == 0) continue;

                    if (!bRenderer.AllowLabel(idx)) continue;

                    Point anchorPoint;
                    Point centroidPoint;
                    ContentAlignment alignment;

                    // The centroid is in geographic units; the anchor cases below turn it into
                    // clip-box pixels.
                    var p = _layer.GetGeoObjectCentroid_Unsorted_Impl(idx);
                    // Aligned labels anchor on the centroid with the record's outer alignment.
                    // GetAnchorPoint may adjust alignment through the ref argument.
                    if (rgx.LabelPositionType == (int)LabelPositionType.Aligned)
                    {
                        // determine anchor
                        alignment = Tools.FromByteCode(rgx.OuterAlignment);
                        anchorPoint = bRenderer.GetAnchorPoint(idx,
                            LabelPositionType.Aligned,
                            p,
                            ref alignment,
                            drawManager.SkinItem,
                            projection,
                            trans,
                            drawManager.ReferencePoint);

                        anchorPoint = centroidPoint = ldc.FromLayoutToClipBoxPixel(anchorPoint);

                        // inner labels are in the top most layer (not "inside" symbols)
                        if (!mapBoundingBox.IsPointInsideP(anchorPoint)) continue;
                    }
                    else if (rgx.LabelPositionType == (int)LabelPositionType.Free)
                    {
                        alignment = ContentAlignment.MiddleCenter;
                        // Free labels anchor on the centroid shifted by the record's stored
                        // offset, centred on that point.
                        anchorPoint = bRenderer.GetAnchorPoint(idx,
                            LabelPositionType.Free,
                            AddPoint(rgx.LabelAnchorPoint, p),
                            ref alignment,
                            drawManager.SkinItem,
                            projection,
                            trans,
                            drawManager.ReferencePoint);

                        anchorPoint = centroidPoint = ldc.FromLayoutToClipBoxPixel(anchorPoint);

                        // custom labels are in the top most layer (not "inside" symbols)
                        if (!mapBoundingBox.IsPointInsideP(anchorPoint)) continue;
                    }
                    else
                    {
                        // test borders
                        alignment = ContentAlignment.MiddleCenter;
                        // Remaining position types compute both the shifted anchor and the plain
                        // centroid. The object is kept when the rectangle spanning the two touches
                        // the widened map box.
                        anchorPoint = ldc.FromLayoutToClipBoxPixel(bRenderer.GetAnchorPoint(idx,
                            LabelPositionType.Free,
                            AddPoint(rgx.LabelAnchorPoint, p),
                            ref alignment,
                            drawManager.SkinItem,
                            projection,
                            trans,
                            drawManager.ReferencePoint));

                        centroidPoint = ldc.FromLayoutToClipBoxPixel(bRenderer.GetAnchorPoint(idx,
                            LabelPositionType.Free,
                            p,
                            ref alignment,
                            drawManager.SkinItem,
                            projection,
                            trans,
                            drawManager.ReferencePoint));

                        RECTANGLE actualRectangle = new RECTANGLE(anchorPoint.X, anchorPoint.Y, anchorPoint.X, anchorPoint.Y);
                        actualRectangle = actualRectangle.AddP(centroidPoint);

                        if (!mapBoundingBox.OverlapsP(actualRectangle)) continue;
                    }

                    // test
                    int lineHeight;
                    int lineWidth;
                    bool flag;
                    string[] txtarr = GetLabelText(usedColumns, idx, out lineHeight, out lineWidth, out flag);
                    // Objects whose label text is empty in every column are skipped.
                    if (flag) continue;


                    // get the box of the text lines

                    // usually font attachments should be of the same size, but keep the max length as the number of chars the box is longer
                    int maxFontCharCount = lineHeight + lineWidth;

                    // A square around the anchor with half-size largest font size times
                    // (lineHeight + lineWidth). Example: two single-line columns give lineHeight
                    // 3; with a width of 10 and a 12-pixel font, the half-size is 156 pixels.
                    RECTANGLE actualFontExtent = new RECTANGLE();

                    actualFontExtent.Left = anchorPoint.X - maxAdditionalFontSize * maxFontCharCount;
                    actualFontExtent.Right = anchorPoint.X + maxAdditionalFontSize * maxFontCharCount;
                    actualFontExtent.Top = anchorPoint.Y - maxAdditionalFontSize * maxFontCharCount;
                    actualFontExtent.Bottom = anchorPoint.Y + maxAdditionalFontSize * maxFontCharCount;

                    // The extent is stretched to include the centroid, so a label is also drawn
                    // when only its centroid end reaches the clip.
                    if (rgx.LabelPositionType == (int)LabelPositionType.FreeWithAnchor)
                    {
                        actualFontExtent = actualFontExtent.AddP(centroidPoint);
                        if (!actualFontExtent.OverlapsP(clipInts)) continue;

                        // Passes the centroid as a second point along with the record's line pen.
                        drawManager.DrawFormattedTextAtPixelPoint(anchorPoint, centroidPoint, rgx.Angle,
                            txtarr, alignment, Tools.FromByteCode(rgx.InnerAlignment), rgx.FontIndex, fonts[0].Length, (int)rgx.LinePenIndex, true);

                    }
                    else
                    {
                        if (!actualFontExtent.OverlapsP(clipInts)) continue;

                        // The anchor is passed as both points and the pen index is -1.
                        drawManager.DrawFormattedTextAtPixelPoint(anchorPoint, anchorPoint, rgx.Angle,
                            txtarr, alignment, Tools.FromByteCode(rgx.InnerAlignment), rgx.FontIndex, fonts[0].Length, -1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one string per used column and reports the line count, the longest line in
        /// characters, and whether every entry was null or empty. lineHeight starts at 1 and grows
        /// by one per column and one per embedded newline.
        /// </summary>
        internal static string[] GetLabelText(List<Column> usedColumns, int objIdx, out int lineHeight, out int lineWidth, out bool isEmpty)
        {
            lineHeight = 1;
            lineWidth = 0;
            isEmpty = true;

            List<string> labelStrings = new List<string>();
            for (int i = 0; i < usedColumns.Count; i++)
            {
                lineHeight += 1;
                Column col = usedColumns[i];
                if (col == null)
                {
                    // A null column keeps its slot as a null entry, which the width scan below
                    // skips.
                    labelStrings.Add(null);
                }
                else if (col.IsNullable_Impl && col.IsNull_Impl(objIdx))
                {
                    labelStrings.Add("");
                }
                else
                {
                    switch (col.DisplayMode)
                    {
                        case ColumnDisplayMode.GeometricObject:
                        case ColumnDisplayMode.Normal:
                        case ColumnDisplayMode.SupplementaryValue1:
                            {
                                // These display modes format the displayed value as a double; all
                                // other modes use the column's own formatted value. Both get the
                                // prefix and suffix.
                                var val = col.GetDisplayedValue(objIdx);
                                var formattedVal = col.Format((double)val.Value);
                                var ls = col.Prefix + formattedVal + col.Suffix;
                                labelStrings.Add(ls);
                                break;
                            }
                        default:
                            labelStrings.Add(col.Prefix + col.GetFormattedValue(objIdx) + col.Suffix);
                            break;
                    }
                }
                // Stays true only while every entry so far is null or of length zero.
                isEmpty &= labelStrings[labelStrings.Count - 1] == null || labelStrings[labelStrings.Count - 1].Length == 0;

                int strwidth = 0;
                // The width of a column is its longest run of characters between newlines.
                if (labelStrings[labelStrings.Count-1] != null)

                for (int j = 0; j < labelStrings[labelStrings.Count - 1].Length; j++)
                {
                    if (labelStrings[labelStrings.Count - 1][j] == '\n')
                    {
                        lineWidth = Math.Max(strwidth, lineWidth);
                        lineHeight++;
                        strwidth = 0;
                    }
                    else
                    {
                        strwidth++;
                    }
                }
                lineWidth = Math.Max(strwidth, lineWidth);
            }
            // Empty entries become a single newline only after the emptiness test. An object whose
            // values are all null is therefore still reported as empty.
            for (int i = 0; i < labelStrings.Count; i++)
            {
                if (labelStrings[i]  != null && labelStrings[i].Equals(""))
                {
                    labelStrings[i] = "\n";
                }
            }
            return labelStrings.ToArray();
        }

        /// <summary>
        /// Same layout as the array version but written into one builder with '\n' between columns.
        /// count tracks where the current column begins in sb so its characters can be scanned for
        /// embedded newlines. Percentage values get a '%' after the value, and partLen counts
        /// it.
        /// </summary>
        static void GetLabelText(List<Column> usedColumns, StringBuilder sb, int objIdx, out int lineHeight, out int lineWidth, out bool isEmpty )
        {
            // sb is cleared first. Unlike the array version, lineHeight grows only for the
            // separators between columns, so a single column reports 1.
            int count = 0;
            lineHeight = 1;
            lineWidth = 0;
            sb.Length = 0;
            isEmpty = true;
            for (int i = 0; i < usedColumns.Count; i++)
            {
                if (i > 0)
                {  
                    sb.Append('\n');
                    count++;
                    lineHeight += 1;
                }
                Column col = usedColumns[i];
                int partLen = 0;
                // A null value appends nothing and leaves partLen at 0, so only the separator
                // marks that column.
                if (!col.IsNullable_Impl || !col.IsNull_Impl(objIdx))
                {
                    switch (col.DisplayMode)
                    {
                        case ColumnDisplayMode.GeometricObject:
                        case ColumnDisplayMode.Normal:
                        case ColumnDisplayMode.SupplementaryValue1:
                            {
                                var val = col.GetDisplayedValue(objIdx);
                                var formattedVal = col.Format((double)val.Value);
                                var prefix = col.Prefix;
                                sb.Append(prefix);
                                sb.Append(formattedVal);
                                sb.Append('%');
                                var suffix = col.Suffix;
                                sb.Append(suffix);
                                // The count includes the appended '%', so the scan and count cover
                                // every character this column wrote.
                                partLen = prefix.Length + formattedVal.Length + 1 + suffix.Length;
                                break;
                            }
                        default:
                            {
                                var prefix = col.Prefix;
                                sb.Append(prefix);                                
                                var formattedVal = col.GetFormattedValue(objIdx);
                                sb.Append(formattedVal);
                                var suffix = col.Suffix;
                                sb.Append(suffix);
                                partLen = prefix.Length + formattedVal.Length + suffix.Length;
                                break;
                            }
                    }
                }
                isEmpty &= partLen == 0;

                int strwidth = 0;
                // Scans only this column's characters, starting at count, which skips the
                // separator newline already counted in lineHeight.
                for (int j = 0; j < partLen; j++)
                {
                    if (sb[count + j] == '\n')
                    {
                        lineWidth = Math.Max(strwidth, lineWidth);
                        lineHeight++;
                        strwidth = 0;
                    }
                    else
                    {
                        strwidth++;
                    }
                }
                lineWidth = Math.Max(strwidth, lineWidth);
                count += partLen;
            }
        }

        /// <summary>
        /// Distance between two integer points in double precision.
        /// </summary>
        private double PointDist(Point p, Point q)
        {
            double x = p.X - q.X;
            double y = p.Y - q.Y;
            return Math.Sqrt(x * x + y * y);
        }

        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            // Selection drawing is not supported and always throws.
            throw new NotSupportedException();
        }

        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            // Selection drawing is not supported and always throws.
            throw new NotSupportedException();
        }

        #endregion
        
        // implementation / helpers

        internal MapLayerOverlapData GetLocalOverlapData(DrawManager drawManager, MapItem skinItem, BoundingBox geoBoxLocalRect, RECTANGLE layoutBox, int[] drawnIndices)
        {
            // Builds the overlap data for one tile from three GetOverlapData passes. Without label
            // columns it returns empty data at once.
            List<Column> usedColumns = GetUsedColumns();

            if (usedColumns.Count == 0) return new MapLayerOverlapData();

            // Fresh occupancy indices for this tile only; tiles share nothing until their results
            // are merged.
            Generic2DIndex<bool> overlapData = new Generic2DIndex<bool>();
            Generic2DIndex<bool> borderOverlapData = new Generic2DIndex<bool>();

            // street label data
            Dictionary<string, List<Point>> streetLabels = new Dictionary<string, List<Point>>();
            StreetLabelData sld = null;

            Dictionary<Point, bool> itemOnStreet = new Dictionary<Point, bool>();

            float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
            // Street-label data is built only when TestForStreetLabels accepts the item and scale.
            // Otherwise an empty StreetLabelData is passed on.
            if (TestForStreetLabels(skinItem, scale))
            {
                sld = CreateStreetLabelData(drawManager, skinItem, geoBoxLocalRect, layoutBox, drawnIndices, usedColumns, new FutureCancelCallback(drawManager.GetCancelled), itemOnStreet);
            }
            else
            {
                sld = new StreetLabelData();
            }

            // Items that CreateStreetLabelData flagged true are converted from geographic to
            // layout points and stored with false. The transformable result is not checked.
            Dictionary<Point, bool> castedItemOnStreet = new Dictionary<Point, bool>();
            bool transformable = true;
            foreach (KeyValuePair<Point, bool> pair in itemOnStreet)
            {
                if (pair.Value)
                {
                    Point point = Map.GeoToLayout(drawManager.Projection, drawManager.Transformation, pair.Key, out transformable);
                    castedItemOnStreet[point] = false;
                }
            }

            // The same overlapData, streetLabels, sld and castedItemOnStreet instances go to all
            // three passes. Whatever a pass records there is seen by the later passes, which run
            // in the order Forced, Unforced, Additional.
            MapLayerOverlapData merged = GetOverlapData(geoBoxLocalRect, layoutBox, drawManager, skinItem, drawnIndices, overlapData, streetLabels, sld, castedItemOnStreet, LabelForceMode.Forced, new FutureCancelCallback(drawManager.GetCancelled));
            merged.Merge(GetOverlapData(geoBoxLocalRect, layoutBox, drawManager, skinItem, drawnIndices, overlapData, streetLabels, sld, castedItemOnStreet, LabelForceMode.Unforced, new FutureCancelCallback(drawManager.GetCancelled)));
            merged.Merge(GetOverlapData(geoBoxLocalRect, layoutBox, drawManager, skinItem, drawnIndices, overlapData, streetLabels, sld, castedItemOnStreet, LabelForceMode.Additional, new FutureCancelCallback(drawManager.GetCancelled)));
            return merged;
        }
    }
}
