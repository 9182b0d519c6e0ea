/*
 * Implements the IBackendRenderer side of a chart renderer: it works out how much area an object's
 * charts take up, draws selection and index maps, visits objects inside a region, places labels,
 * and computes fit rectangles and the largest drawing offset. DrawSelection, DrawIndices and
 * ForEachObjectInsideRegion first throw if the renderer is disposed. When _data.DrawObjects is set
 * and an _objectRenderer exists, they hand the whole call to it. Otherwise they walk all physical
 * objects, skip deleted or grouped ones, and filter the rest. The drawing methods also widen the
 * projected clip by GetMaxDrawOffset, then emit each object's chart rectangle from
 * GetChartRectangle_UnsortedIndex. CalcChartSize reads the shared per-partial-chart state _maxSum,
 * _maxSpan, _maxima and _columns, which must already be filled.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer : IBackendRenderer
    {
        #region Provision of the 'Subject' mechanism

        /// <summary>
        /// See IUndoSubject.WriteBackInternalOffset.
        /// </summary>
        public long WriteBackInternalOffset
        {
            get
            {
                return (_writeBackInternalOffset);
            }
            set
            {
                _writeBackInternalOffset = value;
            }
        }

        #endregion

        #region Auxiliary routines (private)

        /// <summary>
        /// Calculates the actual chart size from data values and the given pixel sizes.
        /// </summary>
        private float CalcChartSize(int objIndex, decimal[][,] values, SizeF[] pixelSizes)
        {
            // Sums the chart area in square pixels over every partial chart, so an object with two
            // partial charts gets the sum of both areas.
            float res = 0;
            
            // The loop runs over pixelSizes, so _data.PartialCharts, _maxSum, _maxSpan, _maxima,
            // _columns and values need at least as many entries as pixelSizes has. A chart type
            // not listed below adds nothing.
            for (int chartIndex = 0; chartIndex < pixelSizes.Length; ++chartIndex)
				switch (_data.PartialCharts[chartIndex].Type)
				{
				case ChartType.ctPie2:
				case ChartType.ctPie2Colored:
				case ChartType.ctPie3:
				case ChartType.ctPie3TiltedBack:
				case ChartType.ctPie4:
				case ChartType.ctPie4TiltedBack:
				case ChartType.ctPie5:
				case ChartType.ctPie5TiltedBack:
				case ChartType.ctPie6:
				case ChartType.ctPie7:
				case ChartType.ctPie8:
				case ChartType.ctPie9:
				case ChartType.ctPie10:
				case ChartType.ctPie11:
				case ChartType.ctPie12:
				case ChartType.ctPie2TiltedBack:
				case ChartType.ctPie2ColoredTiltedBack:
				case ChartType.ctBarTower2:
				case ChartType.ctBarTower3:
				case ChartType.ctBarTower4:
				case ChartType.ctBarTower5:
				case ChartType.ctBarTower6:
				case ChartType.ctBarTower7:
				case ChartType.ctBarTower8:
				case ChartType.ctBarTower9:
				case ChartType.ctBarTower10:
				case ChartType.ctBarTower11:
				case ChartType.ctBarTower12:
				case ChartType.ctCubeTower2:
				case ChartType.ctCubeTower3:
				case ChartType.ctCubeTower4:
				case ChartType.ctCubeTower5:
				case ChartType.ctCubeTower6:
				case ChartType.ctCubeTower7:
				case ChartType.ctCubeTower8:
					// With InRow the area scales with this object's column sum over the
					// largest sum, so an object whose sum is half of _maxSum gets half of Width *
					// Height (e.g. 20 x 20 px and ratio 0.5 gives 200).
					if (_data.PartialCharts[chartIndex].CompareType == ChartCompareType.InRow)
					{
                        // A continue inside this switch moves on to the next chartIndex. A zero
                        // _maxSum therefore leaves this partial chart out entirely instead of
                        // dividing by zero, and a negative _maxSum is also left out by the check
                        // below. Outside InRow the full Width * Height is added no matter what the
                        // data are.
                        if (_maxSum[chartIndex] == 0) continue;
                        decimal columnValue = 0;
                        foreach (Column column in _columns[chartIndex]) columnValue += GetColumnValue(column, objIndex);
						if (_maxSum[chartIndex] > 0)
							res += pixelSizes[chartIndex].Width *
								pixelSizes[chartIndex].Height *
								(float)(columnValue / _maxSum[chartIndex]);
					}
					else
						res += pixelSizes[chartIndex].Width * pixelSizes[chartIndex].Height;
					break;
				// Complex bars always scale by the column sum, whatever the CompareType. With a
				// sum of 30, a _maxSum of 60 and a 40 x 10 px size, the chart adds 200.
				case ChartType.ctComplexBarHorz:
				case ChartType.ctComplexBarVert:
					{
						if (_maxSum[chartIndex] == 0) continue;
						decimal columnValue = 0;
						foreach (Column column in _columns[chartIndex])
							columnValue += GetColumnValue(column, objIndex);
						if (_maxSum[chartIndex] > 0)
							res += pixelSizes[chartIndex].Width *
								pixelSizes[chartIndex].Height *
								(float)(columnValue / _maxSum[chartIndex]);
					}
					break;
				// In InRow these bar types scale by the object's value span over _maxSpan. In
				// other compare modes they add the full pixel area.
				case ChartType.ctBarHorz:
				case ChartType.ctBarVert:
				case ChartType.ctRoses:
				case ChartType.ctBarsWithSurroundings:
				case ChartType.ctThickBarVert:
				case ChartType.ctContingentBarHorz:
				case ChartType.ctContingentBarVert:
				case ChartType.ctThickContingentBarVert:
					if (_data.PartialCharts[chartIndex].CompareType == ChartCompareType.InRow)
					{
						if (_maxSpan[chartIndex] == 0) continue;
						// min and max start at zero, so the span always includes zero. Values -5
						// and 10 give a span of 15, while values 3 and 7 give 7, because min stays
						// 0.
						decimal min = 0, max = 0;
						foreach (Column column in _columns[chartIndex])
						{
							decimal columnValue = GetColumnValue(column, objIndex);
							min = Math.Min(columnValue, min);
							max = Math.Max(columnValue, max);
						}
						if (_maxSpan[chartIndex] > 0)
							res += pixelSizes[chartIndex].Width *
								pixelSizes[chartIndex].Height *
								(float)((max - min) / _maxSpan[chartIndex]);
					}
					else
						res += pixelSizes[chartIndex].Width * pixelSizes[chartIndex].Height;
					break;
				// Bar-line charts ignore CompareType and scale only by the first column against
				// the first maximum. If that maximum is zero or negative, or the first column is
				// null, the chart adds nothing.
				case ChartType.ctBarLineHorz:
				case ChartType.ctBarLineVert:
				case ChartType.ctBarLineHistHorz:
				case ChartType.ctBarLineHistVert:
				case ChartType.ctBarLineFlippedHorz:
				case ChartType.ctBarLineFlippedVert:
					if ((_maxima[chartIndex][0] != 0) && (_columns[chartIndex][0] != null))
						if (_maxima[chartIndex][0] > 0)
							res += pixelSizes[chartIndex].Width * pixelSizes[chartIndex].Height *
								(float)(GetColumnValue(_columns[chartIndex][0], objIndex) / _maxima[chartIndex][0]);
					break;
				// Coordinate charts compute a front face of thisWidth * thisHeight, plus half of
				// the two faces that involve thisDepth. Depth is scaled by the pixel Width, not
				// the Height.
				case ChartType.ctThreefoldCoordinate:
				case ChartType.ctCurveBaseline:
					float thisWidth = 0, thisHeight = 0, thisDepth = 0;
                    // This writes the object's column values into row i, column 0 of the caller's
                    // values array, so the caller sees them after the call. A curve baseline needs
                    // 2 rows and 2 columns, and a threefold coordinate chart needs 3 of each.
                    if (_data.PartialCharts[chartIndex].Type == ChartType.ctCurveBaseline)
                    {
                        for (int i = 0; i < 2; ++i) values[chartIndex][i, 0] = GetColumnValue(_columns[chartIndex][i], objIndex);
                    }
                    else 
                    {
                        for (int i = 0; i < 3; ++i) values[chartIndex][i, 0] = GetColumnValue(_columns[chartIndex][i], objIndex);
                    }
					// InRow uses one common maximum across the column maxima, so all axes share a
					// scale. With maxima 10 and 20, values 5 and 20 and a 40 x 40 px size, the
					// width is 10 and the height is 40, giving an area of 400.
					if (_data.PartialCharts[chartIndex].CompareType == ChartCompareType.InRow)
					{
						decimal maximum = Math.Max(_maxima[chartIndex][0], _maxima[chartIndex][1]);
						// The third maximum counts only when _maxima has more than two entries and
						// the chart is threefold; a curve baseline never has depth.
						if ((_maxima[chartIndex].Length > 2) && (_data.PartialCharts[chartIndex].Type == ChartType.ctThreefoldCoordinate))
							maximum = Math.Max(maximum, _maxima[chartIndex][2]);
						if (maximum > 0)
						{
							thisWidth = (float)(Math.Abs(values[chartIndex][0, 0]) / maximum) * pixelSizes[chartIndex].Width;
							thisHeight = (float)(Math.Abs(values[chartIndex][1, 0]) / maximum) * pixelSizes[chartIndex].Height;
							// Length of a two-dimensional array is its total element count, not
							// its row count. This test therefore passes whenever the array holds
							// more than two elements.
							if ((values[chartIndex].Length > 2) && (_data.PartialCharts[chartIndex].Type == ChartType.ctThreefoldCoordinate))
								thisDepth = (float)(Math.Abs(values[chartIndex][2, 0]) / maximum) * pixelSizes[chartIndex].Width;
							res += thisWidth * thisHeight +
								0.5f * (thisWidth * thisDepth + thisHeight * thisDepth);
						}
					}
					else if (_data.PartialCharts[chartIndex].CompareType == ChartCompareType.InColumn)
					{
						decimal maximum = Math.Max(Math.Abs(values[chartIndex][0, 0]), Math.Abs(values[chartIndex][1, 0]));
						if ((values[chartIndex].Length > 2) && (_data.PartialCharts[chartIndex].Type == ChartType.ctThreefoldCoordinate))
							maximum = Math.Max(maximum, Math.Abs(values[chartIndex][2, 0]));
						// If all of the object's values are zero, the maximum is zero and nothing
						// is added.
						if (maximum > 0)
						{
							thisWidth = (float)(Math.Abs(values[chartIndex][0, 0]) / maximum) * pixelSizes[chartIndex].Width;
							thisHeight = (float)(Math.Abs(values[chartIndex][1, 0]) / maximum) * pixelSizes[chartIndex].Height;
							if ((values[chartIndex].Length > 2) && (_data.PartialCharts[chartIndex].Type == ChartType.ctThreefoldCoordinate))
								thisDepth = (float)(Math.Abs(values[chartIndex][2, 0]) / maximum) * pixelSizes[chartIndex].Width;
							res += thisWidth * thisHeight +
								0.5f * (thisWidth * thisDepth + thisHeight * thisDepth);
						}
					}
					else
					{
						if (_maxima[chartIndex][0] > 0)
							thisWidth = (float)(Math.Abs(values[chartIndex][0, 0]) / _maxima[chartIndex][0]) * pixelSizes[chartIndex].Width;
						if (_maxima[chartIndex][1] > 0)
							thisHeight = (float)(Math.Abs(values[chartIndex][1, 0]) / _maxima[chartIndex][1]) * pixelSizes[chartIndex].Height;
						if ((_maxima[chartIndex].Length > 2) && (_data.PartialCharts[chartIndex].Type == ChartType.ctThreefoldCoordinate) && (_maxima[chartIndex][2] > 0))
							thisDepth = (float)(Math.Abs(values[chartIndex][2, 0]) / _maxima[chartIndex][2]) * pixelSizes[chartIndex].Width;
						res += thisWidth * thisHeight +
							0.5f * (thisWidth * thisDepth + thisHeight * thisDepth);
					}
					break;
				}

            return res;
        }
        #endregion

        #region IBackendRenderer members

        /// <summary>
        /// Draws all selected objects on the object selection map.
        /// </summary>
        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            // Uses the layer's current user view, which must be a UserLayerView, or the cast
            // throws.
            DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
        }
        /// <summary>
        /// Draws all selected objects on the object selection map.
        /// </summary>
        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            // When object shapes are drawn, the whole selection map is left to the object renderer
            // and no chart rectangles are marked.
            if (_data.DrawObjects && (_objectRenderer != null))
            {
                _objectRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
                return;
            }

            // Projects the geo box to screen coordinates so it can be tested against the screen
            // anchors below.
            RectF clip = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            // Adding the largest chart offset widens the clip. An object whose anchor lies just
            // outside the box, but whose chart reaches into it, is then still drawn.
            RECTANGLE maxOffset = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            clip.Left += maxOffset.Left;
            clip.Right += maxOffset.Right;
            clip.Top += maxOffset.Top;
            clip.Bottom += maxOffset.Bottom;

            // The loop runs over unsorted physical indices, including deleted and grouped slots,
            // which are skipped.
            for (int index = 0; index < _layer.PhysicalObjectCount_Impl; ++index)
            {
                if (_layer.IsDeletedOrGrouped_Impl(index)) continue;
                // In toggle mode only objects whose selection changed are drawn. Otherwise all
                // currently selected objects are drawn.
                if (toggle)
                {
                    if (!ulv.SelectionChanged_Unsorted(index)) continue;
                }
                else
                {
                    if (!ulv.IsSelected_Unsorted(index)) continue;
                }

                // Floating-point layers use the object centroid, and other layers use the map
                // layer's anchor point. This matches the anchor the chart is drawn at.
                Point geoCenter = (_layer.Type == LayerType.ltFloatingPoint) ?
                    _layer.GetGeoObjectCentroid_Unsorted_Impl(index) : _mapLayer.GetGeoAnchorPoint_Impl(index);
                PointF anchor = drawManager.Transformation.ApplyForward(
                    drawManager.Projection.Project(geoCenter));
                if (!clip.ContainsL(anchor)) continue;

                RectF chartRect = GetChartRectangle_UnsortedIndex(index, drawManager.Map, false);
                // The buffer is cleared for each object, so each mark covers only that object's
                // chart rectangle.
                drawManager.ClearObject(dmBuffer);
                drawManager.AddLayoutBox(chartRect, dmBuffer);
                drawManager.MarkObject(-1, false, dmBuffer);
            }
        }
        /// <summary>
        /// Draws the given numbers for all objects into the object index map.
        /// </summary>
        /// <param name="mapping">
        /// Adds the objects' drawing numbers to this list in order of appearance.
        /// </param>
        /// <param name="visible">
        /// Specifies whether visible objects (true) or invisible objects (false) are considered.
        /// </param>
        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            if (_data.DrawObjects && (_objectRenderer != null))
            {
                _objectRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
                return;
            }

            RectF clip = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            RECTANGLE maxOffset = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
            clip.Left += maxOffset.Left;
            clip.Right += maxOffset.Right;
            clip.Top += maxOffset.Top;
            clip.Bottom += maxOffset.Bottom;

            for (int index = 0; index < _layer.PhysicalObjectCount_Impl; ++index)
            {
                if (_layer.IsDeletedOrGrouped_Impl(index)) continue;
                // The visible flag selects one group only: true keeps just the visible objects,
                // false keeps just the invisible ones.
                if (visible != _mapLayer.IsObjectVisible_Impl(index)) continue;

                Point geoCenter = (_layer.Type == LayerType.ltFloatingPoint) ?
                    _layer.GetGeoObjectCentroid_Unsorted_Impl(index) : _mapLayer.GetGeoAnchorPoint_Impl(index);
                PointF anchor = drawManager.Transformation.ApplyForward(
                    drawManager.Projection.Project(geoCenter));
                if (!clip.ContainsL(anchor)) continue;

                RectF chartRect = GetChartRectangle_UnsortedIndex(index, drawManager.Map, false);

                int drawingNumber;
                // Reading the count and appending happen together between ThreadSync.Enter and
                // Exit on the list. The drawing number therefore equals the index's position in
                // mapping: with 3 entries already present, this object gets number 3 and
                // mapping[3] holds its index.
                ThreadSync.Enter(mapping);
                try
                {
                    drawingNumber = mapping.Count;
                    mapping.Add(index);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }

                drawManager.ClearObject(dmBuffer);
                drawManager.AddLayoutBox(chartRect, dmBuffer);
                // The object's number is drawn into its chart rectangle, so a hit on the index map
                // can be looked up through mapping.
                drawManager.DrawObjectID(-1, drawingNumber, dmBuffer);
            }
        }

        /// <summary>
        /// Executes the GraphicObjectAction specified for all objects located in 
        /// the given region.
        /// </summary>
        public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
            int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            if (_data.DrawObjects && (_objectRenderer != null))
            {
                _objectRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
                return;
            }

            // Unlike the drawing methods, this test uses no widened clip and always uses the
            // anchor point, even on floating-point layers.
            for (int index = 0; index < _layer.PhysicalObjectCount_Impl; ++index)
            {
                if (_layer.IsDeletedOrGrouped_Impl(index)) continue;
                if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(index)) continue;
            
                Point pt = _mapLayer.GetGeoAnchorPoint_Impl(index);
                // An object qualifies only if its anchor lies in the bounding box and also passes
                // the draw manager's region test; the action gets the unsorted index.
                if (geoBox.Contains(pt) && drawManager.GeoPointInsideRegion(pt))
                    action(index);
            }
        }

        /// <summary>
        /// see IBackendRenderer.
        /// </summary>
        public void Revert()
        {
            // Reverting disposes the renderer. Later calls to the guarded methods here then throw
            // ObjectDisposedException.
            Dispose();
        }

        /// <summary>
        /// see IBackendRenderer.
        /// </summary>
        public bool AllowLabel(int unsortedObjectIndex)
        {
            // Labels are allowed for every object index.
            return true;
        }

        /// <summary>
        /// See 'IBackendRenderer.
        /// </summary>
        public Point GetAnchorPoint(int unsortedObjectIndex, Shared.LabelPositionType lpt, Point labelPoint,
            ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
        {
            // For any position other than Aligned, the alignment is forced to MiddleCenter through
            // the ref parameter. The label point is projected, transformed and cut down to whole
            // pixels.
            if (lpt != LabelPositionType.Aligned)
            {
                alignment = ContentAlignment.MiddleCenter;
                PointF pt = tf.ApplyForward(proj.Project(labelPoint));
                return new Point((int) pt.X, (int) pt.Y);
            }
                
            // Aligned labels are placed on the chart rectangle, which is widened below so the
            // label keeps a gap from the chart.
            RectF chart = GetChartRectangle_UnsortedIndex(unsortedObjectIndex, skinItem.Map, true);
            float height = chart.AbsHeight;
            float width = chart.AbsWidth;

            // Each side grows by a twentieth of the size, so a 100 px wide chart gets 5 px on the
            // left and on the right, 110 px in all. Top is the larger coordinate here.
            chart.Left -= width / 20;
            chart.Right += width / 20;
            chart.Bottom -= height / 20;
            chart.Top += height / 20;

            // Alignment values not listed fall through to the default, which is the chart centre.
            // The int casts truncate toward zero.
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    return new Point((int)chart.Left, (int)chart.Top);
                case ContentAlignment.TopCenter:
                    return new Point((int)((chart.Left + chart.Right) / 2), (int)chart.Top);
                case ContentAlignment.TopRight:
                    return new Point((int)chart.Right, (int)chart.Top);
                case ContentAlignment.MiddleLeft:
                    return new Point((int)chart.Left, (int)((chart.Top + chart.Bottom) / 2));
                default:
                case ContentAlignment.MiddleCenter:
                    return new Point((int)((chart.Left + chart.Right) / 2), (int)((chart.Top + chart.Bottom) / 2));
                case ContentAlignment.MiddleRight:
                    return new Point((int)(chart.Right), (int)((chart.Top + chart.Bottom) / 2));
                case ContentAlignment.BottomLeft:
                    return new Point((int)chart.Left, (int)chart.Bottom);
                case ContentAlignment.BottomCenter:
                    return new Point((int)((chart.Left + chart.Right) / 2), (int)chart.Bottom);
                case ContentAlignment.BottomRight:
                    return new Point((int)chart.Right, (int)chart.Bottom);
            }
        }

        /// <summary>
        /// See 'IBackendRenderer.
        /// </summary>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem,
			UserLayerView ulv, int[] keyList)
        {
            // Starts as an inverted, infinite rectangle so that the first CombineL takes on the
            // first real rectangle. If no object qualifies, the inverted rectangle is returned as
            // is.
            RectF res = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

            int[] keyListClone;
            if (keyList == null)
                keyListClone = null;
            else
            {
                // clone the array because its content will be modified
                keyListClone = (int[])keyList.Clone();
                // sort it because there may be several loops over its content
                Array.Sort(keyListClone);
            }

            // The object renderer gets the caller's keyList unchanged, not the sorted clone.
            if (_data.DrawObjects && (_objectRenderer != null))
                res = res.CombineL(_objectRenderer.GetFitRectangle(onlySelected, skinItem, ulv, keyList));

            // skinItem.Map must be a Map instance, because the result of the as cast is used
            // without a check.
            Map map = skinItem.Map as Map;
            IProjection proj = map.Projection;
            Transformation tf = map.Transformation;
            Point centralPoint = map.CentralPoint;

            // check the layer bounds
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
                if (!_mapLayer.IsObjectVisible_Impl(i)) continue;
                // An object must be visible, must be selected when onlySelected is set, and its
                // key must be in keyListClone when a key list is given.
                if (onlySelected)
                {
                    if (!ulv.IsSelected_Unsorted(i))
                        continue;
                }
                if (keyListClone != null)
                {
                    // if keyListClone is specified then all ids must be contained in it
                    if (Array.BinarySearch(keyListClone, _layer.UnsortedIndexToKey_Impl(i)) < 0)
                        continue;
                }

                // The true argument matches the one GetAnchorPoint uses, so the fit area follows
                // the same chart rectangles that aligned labels are placed on.
                res = res.CombineL(new RectF(GetChartRectangle_UnsortedIndex(i, map, true)));
            }

            return (res);
        }

        /// <summary>
        /// see IBackendRenderer interface.
        /// </summary>
        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf,
            IProjection proj, Point refPoint)
        {
            // Starting from a zero rectangle keeps the anchor point inside the result, even with
            // no partial charts.
            RectF res = new RectF(0, 0, 0, 0);

            // Calculate the maximum chart size. Note that it is not reduced to the diagonal
            // size for round charts. The expected effect is that it becomes a little bit unclear
            // whether or not the chart belongs to an area. This case is especially likely if the
            // chart is located near an area's border and not contained in the area.
            for (int partialIndex = 0; partialIndex < _data.PartialCharts.Length; ++partialIndex)
            {
                // The size is in pixels unless it is fixed in geo units. Then it is scaled by the
                // geometric mean of the scale factors: X 4 and Y -1 give sqrt(4) = 2, so a size of
                // 10 becomes 20.
                float size = _data.PartialCharts[partialIndex].MaximumChartSize;
                if (_data.PartialCharts[partialIndex].SizeFixation == SizeFixationType.Geo)
                    size *= (float)System.Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));

                // A square of side size is centred on the anchor. The alignment then stretches it
                // by another size toward the side the chart extends to, so MiddleCenter ends up 2
                // * size across in both directions.
                RectF partialMaxBounds = new RectF(-size / 2, size / 2, size / 2, -size / 2);
                switch (_data.PartialCharts[partialIndex].Alignment)
                {
                    case ContentAlignment.TopLeft:
                        partialMaxBounds.Right += size;
                        partialMaxBounds.Top += size;
                        break;
                    case ContentAlignment.TopCenter:
                        partialMaxBounds.Left += -0.5f * size;
                        partialMaxBounds.Right += 0.5f * size;
                        partialMaxBounds.Top += size;
                        break;
                    case ContentAlignment.TopRight:
                        partialMaxBounds.Left += -size;
                        partialMaxBounds.Top += size;
                        break;
                    case ContentAlignment.MiddleLeft:
                        partialMaxBounds.Right += size;
                        partialMaxBounds.Top += 0.5f * size;
                        partialMaxBounds.Bottom += -0.5f * size;
                        break;
                    // Alignment values not listed are handled like MiddleCenter.
                    default:
                    case ContentAlignment.MiddleCenter:
                        partialMaxBounds.Left += -0.5f * size;
                        partialMaxBounds.Right += 0.5f * size;
                        partialMaxBounds.Top += 0.5f * size;
                        partialMaxBounds.Bottom += -0.5f * size;
                        break;
                    case ContentAlignment.MiddleRight:
                        partialMaxBounds.Left += -size;
                        partialMaxBounds.Top += 0.5f * size;
                        partialMaxBounds.Bottom += -0.5f * size;
                        break;
                    case ContentAlignment.BottomLeft:
                        partialMaxBounds.Right += size;
                        partialMaxBounds.Bottom += -size;
                        break;
                    case ContentAlignment.BottomCenter:
                        partialMaxBounds.Left += -0.5f * size;
                        partialMaxBounds.Right += 0.5f * size;
                        partialMaxBounds.Bottom += -size;
                        break;
                    case ContentAlignment.BottomRight:
                        partialMaxBounds.Left += -size;
                        partialMaxBounds.Bottom += -size;
                        break;
                }

                // Chart labels add room: Top or Bottom adds size vertically and size to the right,
                // and Left or Right adds 2 * size horizontally.
                if (_data.PartialCharts[partialIndex].LabelType != ChartLabelType.None)
                {
                    switch (_data.PartialCharts[partialIndex].LabelPosition)
                    {
                        case ChartLabelPosition.Top:
                            partialMaxBounds.Top += size;
                            partialMaxBounds.Right += size;
                            break;
                        case ChartLabelPosition.Bottom:
                            partialMaxBounds.Bottom -= size;
                            partialMaxBounds.Right += size;
                            break;
                        case ChartLabelPosition.Left:
                            partialMaxBounds.Left -= 2 * size;
                            break;
                        case ChartLabelPosition.Right:
                            partialMaxBounds.Right += 2 * size;
                            break;
                    }
                }

                // Axis labels add room in the same way, chosen by the direction the chart faces.
                if (_data.PartialCharts[partialIndex].XAxisLabelType != ChartLabelType.None)
                {
                    switch (_data.PartialCharts[partialIndex].FaceDirection)
                    {
                        case ChartFaceDirection.Right:
                            partialMaxBounds.Top += size;
                            partialMaxBounds.Right += size;
                            break;
                        case ChartFaceDirection.Left:
                            partialMaxBounds.Bottom -= size;
                            partialMaxBounds.Right += size;
                            break;
                        case ChartFaceDirection.Up:
                            partialMaxBounds.Left -= 2 * size;
                            break;
                        case ChartFaceDirection.Down:
                            partialMaxBounds.Right += 2 * size;
                            break;
                    }
                }

                // The union over all partial charts yields the largest extent any of them can
                // reach from the anchor.
                res = res.CombineL(partialMaxBounds);
            }

            return (new RECTANGLE(res));
        }

        /// <summary>
        /// Reimplementation of IMapRenderer.CreateCopy.
        /// </summary>
        public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
        {
            // forMapLayer must be a MapLayer, or the cast throws InvalidCastException.
            ChartRenderer res = new ChartRenderer((MapLayer)forMapLayer, null, -1, null);

            // The copy receives this renderer's _data object through SetParameter under the key
            // "DATA". No other state is passed here.
            res.SetParameter("DATA", new object[] { _data });

            return (res);
        }

        /// <summary>
        /// See 'GeoObjectRenderer.Owner'.
        /// </summary>
        public IProjectMember Owner
        {
            get
            {
                // _owner must be compatible with IProjectMember, or the cast throws.
                return ((IProjectMember)_owner);
            }
        }

        #endregion
    }
}
