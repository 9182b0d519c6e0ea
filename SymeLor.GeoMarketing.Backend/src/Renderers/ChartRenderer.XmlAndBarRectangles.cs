/*
 * Turns column values into text, writes the renderer's chart descriptions and legend settings into
 * an XML element, and computes the layout bounding rectangles of bar and stack charts for one
 * object. CreateXml emits one chart element per partial chart, in list order, and then a legend
 * element. Both rectangle methods call CacheExtrema before they read the per-chart arrays
 * _maxSpan, _maxima, _minima and _maxSum, which are indexed by chart and then by column. Each one
 * derives a scale along the value axis and a baseline offset from the object's column values, then
 * aligns the chart around the anchor. It then pads the box for 3D types, widens it for an axis or
 * a base, and can merge in the label rectangle.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using SymeLor.GeoMarketing.Filters;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer: IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region Private
        /// <summary>
        /// Returns an empty string for a missing column or a null cell; otherwise the cell is read
        /// as a decimal, formatted by the column, and wrapped in the column's prefix and suffix.
        /// </summary>
        private static string GetFormattedColumnValue(Column col, int objIndex)
        {
            if (col == null)
                return string.Empty;

            // Because of short-circuiting, IsNull_Impl is queried only for columns that report
            // themselves nullable, so a non-nullable column always goes on to formatting.
            if (col.IsNullable_Impl && col.IsNull_Impl(objIndex))
                return string.Empty;

            return col.Prefix + col.Format(col.GetValueAsDecimal(objIndex)) + col.Suffix;
        }
        #endregion

        #region Import / Export
        /// <summary>
        /// Builds a detached chartRenderer element; the caller has to append it to the document.
        /// Each chart element holds a font child first and then one columnRef per column ID. The
        /// legend element always comes after all chart elements.
        /// </summary>
        public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
        {
            // When saveBlocks is false, _writeBackInternalOffset keeps whatever value it already
            // had; only a true value sets it.
            if (saveBlocks)
                _writeBackInternalOffset = 1;

            XmlElement result = xmlDoc.CreateElement("chartRenderer");
            result.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
            result.SetAttribute("drawTransparent", XmlTools.Format(_data.DrawTransparent));

            foreach (ChartDescription cd in _data.PartialCharts)
            {
                XmlElement chartEl = xmlDoc.CreateElement("chart");
                result.AppendChild(chartEl);

                // Enum settings are written with ToString, so the XML holds the member names
                // rather than numeric values, and renaming an enum member changes the stored text.
                chartEl.SetAttribute("type", cd.Type.ToString());
                chartEl.SetAttribute("compareType", cd.CompareType.ToString());
                chartEl.SetAttribute("fixation", cd.SizeFixation.ToString());
                chartEl.SetAttribute("size", XmlTools.Format(cd.MaximumChartSize));
                chartEl.SetAttribute("unitsPerCube", XmlTools.Format(cd.UnitsPerCube));
                chartEl.SetAttribute("alignment", cd.Alignment.ToString());
                chartEl.SetAttribute("orientation", cd.FaceDirection.ToString());
                chartEl.SetAttribute("labelType", cd.LabelType.ToString());
                chartEl.SetAttribute("labelPosition", cd.LabelPosition.ToString());
                chartEl.SetAttribute("xAxisLabelType", cd.XAxisLabelType.ToString());
                chartEl.SetAttribute("drawBase", XmlTools.Format(cd.DrawBase));
                chartEl.SetAttribute("drawYAxis", XmlTools.Format(cd.DrawYAxis));
                chartEl.SetAttribute("explosionFactor", XmlTools.Format(cd.ExplosionFactor));

                chartEl.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", cd.LabelFont));

                // ColumnCaptions is read with the same index as ColumnIDs, so it must be at least
                // as long as ColumnIDs or this loop throws IndexOutOfRangeException.
                for (int i = 0; i < cd.ColumnIDs.Length; i++)
                {
                    XmlElement colRefEl = xmlDoc.CreateElement("columnRef");
                    chartEl.AppendChild(colRefEl);

                    colRefEl.SetAttribute("columnId", XmlTools.Format(cd.ColumnIDs[i]));
                    colRefEl.SetAttribute("description", cd.ColumnCaptions[i]);

                    // Brushes and Symbols may be null or shorter than ColumnIDs. A column then
                    // just gets no brush or symbol child; with two brushes and three columns, the
                    // third columnRef has no brush element.
                    if (cd.Brushes != null && cd.Brushes.Length > i)
                        colRefEl.AppendChild(
                            XmlTools.CreateBrushElement(xmlDoc, "brush", cd.Brushes[i])
                        );

                    // The symbol is passed by ref, so CreateSymbolElement can change the array
                    // entry in place. The owner's project is cast to Project, which throws
                    // InvalidCastException if it is some other implementation.
                    if (cd.Symbols != null && cd.Symbols.Length > i)
                        colRefEl.AppendChild(
                            XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref cd.Symbols[i], (Project)_owner.Project)
                        );
                }
            }

            XmlElement legend = xmlDoc.CreateElement("legend");
            result.AppendChild(legend);
            legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
            
            // A null title or subtitle writes no attribute at all, while an empty string writes an
            // empty attribute.
            if (_data.LegendTitle != null)
                legend.SetAttribute("title", _data.LegendTitle);

            if (_data.LegendSubtitle != null)
                legend.SetAttribute("subtitle", _data.LegendSubtitle);
            
            return result;
        }

        // this method is required to rewrite column ids after import
        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue)
        {
            // Only the stream and the key rewrite table are forwarded; rendererElement and
            // pathQueue are not passed on to the other overload.
            FinishImport(source, keyRewriteTable);
        }

        /// <summary>
        /// Has no effect; updates is neither read nor changed.
        /// </summary>
        public void TestRealloc(Dictionary<string, long> updates)
        {
        }

        /// <summary>
        /// Has no effect; updates is neither read nor changed.
        /// </summary>
        public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
        }
        #endregion

        #region Get Object Sizes
        /// <summary>
        /// Computes the box an object's multi-bar chart occupies in layout space. scaleY ends as
        /// the fraction of size the bars span along the value axis, and epsY as the fraction from
        /// the low end at which the zero baseline lies. Both are then turned into coordinates
        /// around the anchor, padded by type and by axis or base drawing, and optionally merged
        /// with the label box.
        /// </summary>
        private RectF GetBarChartRectangle(ref ChartDescription cd, PointF anchor, int chartIndex, int objectIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            // With geo size fixation the configured size is a map distance and is converted to
            // layout units through the transformation; otherwise it is used unchanged.
            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
                size = (float)Map.GeoToLayout(transformation, size);

            float scaleX = 1;
            float scaleY;
            float epsY = 0;

            // _maxSpan holds one span per chart, which InColumn mode uses so that every object is
            // measured against the same range.
            decimal span = _maxSpan[chartIndex];
            if (cd.CompareType == ChartCompareType.InColumn)
            {
                // A zero span is replaced by 1 so the divisions below cannot divide by zero; all
                // bars then come out flat.
                if (span == 0)
                    span = 1;

                // The amplitudes start at 0, so the range always includes zero; with values -2 and
                // 6 the range is -2..6 even though no value is 0. With span 16 that gives scaleY
                // 8/16 = 0.5 and epsY 2/16 = 0.125.
                decimal minAmplitude = 0;
                decimal maxAmplitude = 0;
                for (int i = 0; i < _columns[chartIndex].Length; i++)
                {
                    decimal v = GetColumnValue(_columns[chartIndex][i], objectIndex);
                    minAmplitude = Math.Min(v, minAmplitude);
                    maxAmplitude = Math.Max(v, maxAmplitude);
                }
                if (span > 0)
                {
                    scaleY = (float)((maxAmplitude - minAmplitude) / span);
                    epsY = (float)(-minAmplitude / span);
                }
                else
                    scaleY = epsY = 0;
            }
            else if (cd.CompareType == ChartCompareType.InRow)
            {
                // InRow mode gives each object the full height and places the baseline inside its
                // own range; values -1 and 3 give epsY 1/4 = 0.25.
                scaleY = 1;

                decimal minAmp = 0;
                decimal maxAmp = 0;
                for (int j = 0; j < _columns[chartIndex].Length; j++)
                {
                    decimal val = GetColumnValue(_columns[chartIndex][j], objectIndex);
                    maxAmp = Math.Max(val, maxAmp);
                    minAmp = Math.Min(val, minAmp);
                }

                // Since minAmp starts at or below 0 and maxAmp at or above 0, they are equal only
                // when all values are zero; maxAmp 1 then yields epsY 0.
                if (minAmp == maxAmp)
                    maxAmp = 1;
                if (maxAmp - minAmp > 0)
                    epsY = (float)(-minAmp / (maxAmp - minAmp));
                else
                    epsY = 0;
            }
            else	// Scale to single value maximum
            {
                // This mode scales each column by its own extreme. numPositiveValues and
                // numNegativeValues become the shares of height reserved above and below zero. For
                // a column with maximum 10 and minimum -5, the positive side dominates, so the
                // positive share is 1 and the negative share is at least 5/10 = 0.5.
                decimal numPositiveValues = 0;
                decimal numNegativeValues = 0;

                for (int i = 0; i < _columns[chartIndex].Length; i++)
                {
                    if (_maxima[chartIndex][i] != _minima[chartIndex][i])	// at least some value was != 0
                        if (_maxima[chartIndex][i] > -_minima[chartIndex][i])
                        {
                            numPositiveValues = 1;
                            numNegativeValues = Math.Max((-_minima[chartIndex][i]) / _maxima[chartIndex][i], numNegativeValues);
                        }
                        else
                        {
                            numNegativeValues = 1;
                            numPositiveValues = Math.Max((-_maxima[chartIndex][i]) / _minima[chartIndex][i], numPositiveValues);
                        }
                }

                // If no column contributed, the positive share is set to 1 so the divisor below is
                // not zero for columns that have an extreme.
                if (numPositiveValues == 0 && numNegativeValues == 0)
                    numPositiveValues = 1;

                decimal minVal = 0;
                decimal maxVal = 0;

                // Each value is divided by the combined share times its column's largest
                // magnitude. With shares 1 and 0.5 and an extreme of 10, the divisor is 15, so 6
                // becomes 0.4 and -5 becomes about -0.333. That gives scaleY 0.733 and epsY 0.333.
                for (int i = 0; i < _columns[chartIndex].Length; i++)
                {
                    decimal val = GetColumnValue(_columns[chartIndex][i], objectIndex);
                    decimal cnt = (numPositiveValues + numNegativeValues) *
                        Math.Max(_maxima[chartIndex][i], -_minima[chartIndex][i]);
                    // A column whose divisor is zero maps every value to 0 instead of dividing by
                    // zero.
                    decimal cval = cnt != 0 ? val / cnt : 0;

                    maxVal = Math.Max(maxVal, cval);
                    minVal = Math.Min(minVal, cval);
                }

                scaleY = (float)(maxVal - minVal);
                epsY = (float)(-minVal);
            }

            // For sideways charts the value axis is X, so the value scale moves to scaleX and the
            // cross axis takes the full size.
            if (cd.FaceDirection == ChartFaceDirection.Right || cd.FaceDirection == ChartFaceDirection.Left)
            {
                scaleX = scaleY;
                scaleY = 1;
            }

            // The anchor is moved so the chart box is centred on it, and AlignLayoutAnchor then
            // shifts it according to the chart's alignment and scaled size.
            anchor.X -= size / 2 * scaleX;
            anchor.Y -= size / 2 * scaleY;
            anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, new SizeF(scaleX * size, scaleY * size));

            // Top holds the larger Y value and Bottom the smaller; the Math.Max and Math.Min
            // updates below rely on this.
            RectF result = new RectF(anchor.X, anchor.Y + scaleY * size, anchor.X + size * scaleX, anchor.Y);

            // 3D types are padded by a quarter of one bar width, which is size divided by the
            // column count; size 40 with 4 columns pads 2.5. The MultiBar3D and cylinder types pad
            // every side. The flat and cube types pad only along the value axis. The 2D types are
            // left unchanged.
            switch (cd.Type)
            {
                case ChartType.MultiBar3D:
                case ChartType.MultiCylinder3D:
                case ChartType.MultiCylinderFlat3D:
                    result.Left -= 0.25f * size / _columns[chartIndex].Length;
                    result.Bottom -= 0.25f * size / _columns[chartIndex].Length;
                    result.Right += 0.25f * size / _columns[chartIndex].Length;
                    result.Top += 0.25f * size / _columns[chartIndex].Length;
                    break;
                case ChartType.MultiBarFlat3D:
                case ChartType.MultiCube3D:
                case ChartType.MultiCubeFlat3D:
                    if (cd.FaceDirection == ChartFaceDirection.Left || cd.FaceDirection == ChartFaceDirection.Right)
                    {
                        result.Left -= 0.25f * size / _columns[chartIndex].Length;
                        result.Right += 0.25f * size / _columns[chartIndex].Length;
                    }
                    else
                    {
                        result.Bottom -= 0.25f * size / _columns[chartIndex].Length;
                        result.Top += 0.25f * size / _columns[chartIndex].Length;
                    }
                    break;
                case ChartType.MultiBar2D:
                    break;
                case ChartType.MultiCylinder2D:
                    break;
            }

            // When a Y axis or base is drawn, the box is widened across the bars by half a bar
            // width for 2D types and by a full bar width for other types. For non-2D types, an
            // axis sets the full value extent regardless of scale. A base instead only grows the
            // box to cover a slab half a bar width thick around the baseline.
            switch (cd.FaceDirection)
            {
                case ChartFaceDirection.Up:
                    {
                        float barWidth = size / _columns[chartIndex].Length;
                        // epsY turns from a fraction into layout units here; 0.125 with size 40
                        // becomes 5.
                        epsY *= size;

                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Left = anchor.X - 0.5f * barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Left = anchor.X - barWidth;
                                result.Right = anchor.X + size + barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Left = anchor.X - 0.5f * barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Left = anchor.X - barWidth;
                                result.Right = anchor.X + size + barWidth;
                                result.Top = Math.Max(result.Top, anchor.Y + epsY + 0.5f * barWidth);
                                result.Bottom = Math.Min(result.Bottom, anchor.Y + epsY - 0.5f * barWidth);
                            }
                        }
                        // else leave as it is
                    }
                    break;
                case ChartFaceDirection.Down:
                    {
                        float barWidth = size / _columns[chartIndex].Length;
                        epsY *= size;

                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Left = anchor.X - 0.5f * barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Left = anchor.X - barWidth;
                                result.Right = anchor.X + size + barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Left = anchor.X - 0.5f * barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Left = anchor.X - barWidth;
                                result.Right = anchor.X + size + barWidth;
                                // Downward charts are mirrored, so the baseline is measured back
                                // from the far end, anchor.Y + size * scaleY.
                                result.Top = Math.Max(result.Top, anchor.Y + size * scaleY - epsY + 0.5f * barWidth);
                                result.Bottom = Math.Min(result.Bottom, anchor.Y + size * scaleY - epsY - 0.5f * barWidth);
                            }
                        }
                        // else leave as it is
                    }
                    break;
                case ChartFaceDirection.Right:
                    {
                        float barWidth = size / _columns[chartIndex].Length;
                        epsY *= size;

                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - barWidth;
                                result.Top = anchor.Y + size + barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                                result.Left = anchor.X - 0.5f * barWidth;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - barWidth;
                                result.Top = anchor.Y + size + barWidth;
                                // Because the value scale was moved to scaleX, epsY is measured
                                // along X here, from the left edge of the chart.
                                result.Right = Math.Max(result.Right, anchor.X + epsY + 0.5f * barWidth);
                                result.Left = Math.Min(result.Left, anchor.X + epsY - 0.5f * barWidth);
                            }
                        }
                        // else leave as it is
                    }
                    break;
                case ChartFaceDirection.Left:
                    {
                        float barWidth = size / _columns[chartIndex].Length;
                        epsY *= size;

                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - barWidth;
                                result.Top = anchor.Y + size + barWidth;
                                result.Right = anchor.X + size + 0.5f * barWidth;
                                result.Left = anchor.X - 0.5f * barWidth;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.MultiBar2D || cd.Type == ChartType.MultiCylinder2D)
                            {
                                result.Bottom = anchor.Y - 0.5f * barWidth;
                                result.Top = anchor.Y + size + 0.5f * barWidth;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - barWidth;
                                result.Top = anchor.Y + size + barWidth;
                                // Leftward charts are mirrored along X, so the baseline is
                                // measured back from anchor.X + size * scaleX.
                                result.Right = Math.Max(result.Right, anchor.X + size * scaleX - epsY + 0.5f * barWidth);
                                result.Left = Math.Min(result.Left, anchor.X + size * scaleX - epsY - 0.5f * barWidth);
                            }
                        }
                        // else leave as it is
                    }
                    break;
            }

            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                        cd.XAxisLabelType != ChartLabelType.None ||
                        cd.DrawYAxis)
                {
                    // One of scaleX and scaleY is always 1 here, so Math.Min passes the value-axis
                    // extent when it is below full size. CombineL widens the box so that it also
                    // covers the label rectangle.
                    result = result.CombineL(
                        GetChartLabelRectangle(result, ref cd, Math.Min(scaleX, scaleY) * size, true,
                            _columns[chartIndex].Length, objectIndex, _columns[chartIndex],
                            transformation)
                        );
                }
            }

            return result;
        }

        /// <summary>
        /// Computes the box of one object's stacked chart. First a length factor scaleY is found,
        /// plus the total size of negative slices. Then a stack half the chart size thick is placed
        /// around the anchor and padded for 3D types. Finally the box is widened for an axis or a
        /// base at the offset where the negative slices end.
        /// </summary>
        private RectF GetStackChartRectangle(ref ChartDescription cd, PointF anchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
                size = (float)Map.GeoToLayout(transformation, size);

            // In this method scaleX is not a horizontal factor but the stack total used to turn
            // negativeHeight into a fraction. negativeHeight sums the magnitudes of negative
            // values, and slicesWithNegatives counts them.
            float scaleX = 0;
            decimal negativeHeight = 0;
            float scaleY = 1;
            int slicesWithNegatives = 0;

            // PHASE ONE: get compare scale
            if (cd.CompareType == ChartCompareType.InRow)
            {
                // InRow mode keeps scaleY at 1, so every stack fills the full length. Values 3, -2
                // and 5 give scaleX 10, negativeHeight 2 and one negative slice.
                for (int i = 0; i < _columns[chartIndex].Length; i++)
                {
                    decimal val = GetColumnValue(_columns[chartIndex][i], objIndex);
                    scaleX += (float)Math.Abs(val);

                    if (val < 0)
                    {
                        slicesWithNegatives++;
                        negativeHeight -= val;
                    }
                }
            }
            else
            {
                // Otherwise stacks are compared against the largest sum over all objects; a zero
                // maximum sum gives scaleY 0.
                scaleX = (float)_maxSum[chartIndex];

                decimal posValueSum = 0;
                for (int i = 0; i < _columns[chartIndex].Length; i++)
                {
                    decimal val = GetColumnValue(_columns[chartIndex][i], objIndex);
                    if (val < 0)
                    {
                        slicesWithNegatives++;
                        negativeHeight -= val;
                    }
                    else
                        posValueSum += val;
                }

                // Positive values and negative magnitudes both count toward the stack length; with
                // a maximum sum of 20, values 6 and -4 give scaleY 0.5.
                scaleY = _maxSum[chartIndex] != 0 ? (float)((posValueSum + negativeHeight) / _maxSum[chartIndex]) : 0;
            }

            RectF result = new RectF();

            // PHASE TWO: do some magic related to the chart type
            if (cd.FaceDirection == ChartFaceDirection.Up || cd.FaceDirection == ChartFaceDirection.Down)
            {
                // A vertical stack is half the size wide, from 0.25 to 0.75 of size across, and
                // size * scaleY long.
                anchor.X -= size / 2;
                anchor.Y -= size * scaleY / 2;
                anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, new SizeF(size / 2, size * scaleY));
                result = new RectF(anchor.X + 0.25f * size, anchor.Y + scaleY * size,
                    anchor.X + 0.75f * size, anchor.Y);
            }
            else
            {
                // A horizontal stack runs size * scaleY along X and lies between 0.25 and 0.75 of
                // size in Y.
                anchor.X -= size * scaleY / 2;
                anchor.Y -= size / 2;
                anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, new SizeF(size * scaleY, size / 2));
                result = new RectF(anchor.X, anchor.Y + 0.75f * size, anchor.X + scaleY * size, anchor.Y + 0.25f * size);
            }

            // 3D stack types are padded by an eighth of size. Stack3D and the cylinder types pad
            // every side, the flat and cube types pad only one axis, and Stack2D is left
            // unchanged.
            switch (cd.Type)
            {
                case ChartType.Stack3D:
                case ChartType.StackCylinder3D:
                case ChartType.StackCylinderFlat3D:
                    result.Left -= 0.125f * size;
                    result.Bottom -= 0.125f * size;
                    result.Top += 0.125f * size;
                    result.Right += 0.125f * size;
                    break;
                case ChartType.StackBarFlat3D:
                case ChartType.StackCube3D:
                case ChartType.StackCubeFlat3D:
                    if (cd.FaceDirection == ChartFaceDirection.Left || cd.FaceDirection == ChartFaceDirection.Right)
                    {
                        result.Left -= 0.125f * size;
                        result.Right += 0.125f * size;
                    }
                    else
                    {
                        result.Bottom -= 0.125f * size;
                        result.Top += 0.125f * size;
                    }
                    break;
                case ChartType.Stack2D:
                    break;	// nothing to do about this.
            }

            // The explosion factor splits the length into gaps and slices. With factor 0.25, size
            // 40, scaleY 1 and 4 columns, each gap is 0.2 * 40 / 4 = 2 and barHeight is 32. One
            // negative slice with negativeHeight 2 of a total of 10 then puts dstY at 2 + 0.2 * 32
            // = 8.4.
            float explodedBarWidth = cd.ExplosionFactor / (1f + cd.ExplosionFactor) *
                size * scaleY / _columns[chartIndex].Length;
            float barHeight = 1f / (1f + cd.ExplosionFactor) * size;
            // dstY is where the negative slices end; a zero stack total skips the division and
            // counts only the gaps.
            float dstY = slicesWithNegatives * explodedBarWidth + (scaleX != 0 ? (float)negativeHeight / scaleX : 0) * barHeight;

            // PHASE THREE: do something magic related to the face direction
            switch (cd.FaceDirection)
            {
                case ChartFaceDirection.Up:
                case ChartFaceDirection.Down:
                    {
                        // Downward stacks are mirrored, so the end of the negative part is
                        // measured back from the far end of the stack.
                        if (cd.FaceDirection == ChartFaceDirection.Down)
                            dstY = size * scaleY - dstY;

                        // An axis on a 3D stack sets a box of a quarter size beyond a full size
                        // square on every side, whatever the stack's length. On a 2D stack an axis
                        // or a base only widens the box across to the full size.
                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.Stack2D)
                            {
                                result.Left = anchor.X;
                                result.Right = anchor.X + size;
                            }
                            else
                            {
                                result.Left = anchor.X - 0.25f * size;
                                result.Right = anchor.X + 1.25f * size;
                                result.Top = anchor.Y + 1.25f * size;
                                result.Bottom = anchor.Y - 0.25f * size;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.Stack2D)
                            {
                                result.Left = anchor.X;
                                result.Right = anchor.X + size;
                            }
                            else
                            {
                                result.Left = anchor.X - 0.25f * size;
                                result.Right = anchor.X + 1.25f * size;
                                // A base on a 3D stack only grows the box to cover a slab of a
                                // quarter size on either side of dstY.
                                result.Top = Math.Max(result.Top, anchor.Y + dstY + 0.25f * size);
                                result.Bottom = Math.Min(result.Bottom, anchor.Y + dstY - 0.25f * size);
                            }
                        }
                        // else leave as it is
                        break;
                    }
                case ChartFaceDirection.Left:
                case ChartFaceDirection.Right:
                    {
                        // Leftward stacks are mirrored along X in the same way that downward
                        // stacks are mirrored along Y.
                        if (cd.FaceDirection == ChartFaceDirection.Left)
                            dstY = size * scaleY - dstY;

                        if (cd.DrawYAxis)
                        {
                            if (cd.Type == ChartType.Stack2D)
                            {
                                result.Bottom = anchor.Y;
                                result.Top = anchor.Y + size;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - 0.25f * size;
                                result.Top = anchor.Y + 1.25f * size;
                                result.Right = anchor.X + 1.25f * size;
                                result.Left = anchor.X - 0.25f * size;
                            }
                        }
                        else if (cd.DrawBase)
                        {
                            if (cd.Type == ChartType.Stack2D)
                            {
                                result.Bottom = anchor.Y;
                                result.Top = anchor.Y + size;
                            }
                            else
                            {
                                result.Bottom = anchor.Y - 0.25f * size;
                                result.Top = anchor.Y + 1.25f * size;
                                result.Right = Math.Max(result.Right, anchor.X + dstY + 0.25f * size);
                                result.Left = Math.Min(result.Left, anchor.X + dstY - 0.25f * size);
                            }
                        }
                        // else leave as it is
                        break;
                    }
            }

            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                        cd.XAxisLabelType != ChartLabelType.None ||
                        cd.DrawYAxis)
                {
                    // The height passed for labels never drops below half of size, so a stack with
                    // scaleY 0.2 and size 40 passes 20 rather than 8.
                    float squeezedHeight = size * Math.Max(scaleY, 0.5f);

                    result = result.CombineL(
                        GetChartLabelRectangle(result, ref cd, squeezedHeight, true,
                            _columns[chartIndex].Length, objIndex, _columns[chartIndex],
                            transformation)
                        );
                }
            }

            return result;
        }
        #endregion
    }
}
