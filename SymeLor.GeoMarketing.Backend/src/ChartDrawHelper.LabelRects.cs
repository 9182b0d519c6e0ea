/*
 * Works out the pixel-space rectangles that a chart's labels take up, and narrows a chart
 * rectangle to leave padding at the ends of its axis. GetChartLabelRect places a label block
 * beside the chart using the size from GetChartLabelSize, which counts entries with GetValueCount
 * and measures each label string. GetChartAxisLabelRect works out how many slots the axis has for
 * the chart type, pads the rectangle with AdjustRectangleForBase_Pixel, places one label per slot
 * centre, and merges the measured boxes. All of them read per-chart settings from _descriptions
 * and _pixelSizes by chart index, and use _drawManager for coordinate conversion and text
 * measurement. AdjustRectangleForBase_Layout applies the same padding scheme in layout
 * coordinates.
 */
using System;
using System.Drawing;

using Gk = SymeLor.GeoMarketing;
using Interfaces = SymeLor.GeoMarketing.Interfaces;
using GLowLevel = SymeLor.GeoMarketing.LowLevelBackend;
using Shared = SymeLor.GeoMarketing.Shared;
namespace SymeLor.GeoMarketing.Backend
{
    partial class ChartDrawHelper
    {
        /// <summary>
        /// Returns the label block's rectangle in pixels, outside chartRect on the side given by
        /// LabelPosition, with a gap of a tenth of this chart's pixel size along that axis. The
        /// arguments are passed as left, top, right, bottom, and y grows downward. Example: Bottom,
        /// chart bottom 200, pixel height 50, label height 30 gives top 205 and bottom 235.
        /// </summary>
        Shared.RectF GetChartLabelRect(Shared.RectF chartRect, decimal[,] values, Column[] columns, string[] objectNames, int chartIndex)
        {
            // The size is computed before the switch because every placement needs its width or
            // height. A label type of None yields 0 by 0, so only the gap remains.
            SizeF size = GetChartLabelSize(values, columns, objectNames, chartIndex);
            switch (_descriptions[chartIndex].LabelPosition)
            {
                case Interfaces.ChartLabelPosition.Bottom:
                    // Below the chart and left-aligned with it: the top edge is one gap under
                    // chartRect.Bottom and the block extends down by its measured height.
                    return new Shared.RectF(chartRect.Left,
                                           chartRect.Bottom + 0.1f * _pixelSizes[chartIndex].Height,
                                           chartRect.Left + size.Width,
                                           chartRect.Bottom + size.Height + 0.1f * _pixelSizes[chartIndex].Height);
                case Interfaces.ChartLabelPosition.Top:
                    // Above the chart: the bottom edge is one gap over chartRect.Top and the block
                    // extends up by its height.
                    return new Shared.RectF(chartRect.Left,
                                           chartRect.Top - size.Height - 0.1f * _pixelSizes[chartIndex].Height,
                                           chartRect.Left + size.Width,
                                           chartRect.Top - 0.1f * _pixelSizes[chartIndex].Height);
                case Interfaces.ChartLabelPosition.Left:
                    // Left of the chart: the right edge is one horizontal gap before
                    // chartRect.Left. Both vertical coordinates are the chart's vertical midpoint,
                    // so this rectangle has zero height and gives only the horizontal extent and
                    // the centre line.
                    return new Shared.RectF(chartRect.Left - size.Width - 0.1f * _pixelSizes[chartIndex].Width,
                                           0.5f * (chartRect.Bottom + chartRect.Top),
                                           chartRect.Left - 0.1f * _pixelSizes[chartIndex].Width,
                                           0.5f * (chartRect.Bottom + chartRect.Top));

                case Interfaces.ChartLabelPosition.Right:
                    // Mirrors the Left case on the right side, again with zero height at the
                    // vertical midpoint.
                    return new Shared.RectF(chartRect.Right + 0.1f * _pixelSizes[chartIndex].Width,
                                           0.5f * (chartRect.Bottom + chartRect.Top),
                                           chartRect.Right + size.Width + 0.1f * _pixelSizes[chartIndex].Width,
                                           0.5f * (chartRect.Bottom + chartRect.Top));
            }
            // Any LabelPosition not handled above gives a zero-size rectangle at the chart's
            // top-left corner.
            return new Shared.RectF(chartRect.Left, chartRect.Top, chartRect.Left, chartRect.Top);
        }
        /// <summary>
        /// Measures a vertical list of label lines in pixels. The height is one line unit per
        /// entry. The width is the widest string plus a fixed margin of one line unit.
        /// </summary>
        SizeF GetChartLabelSize(decimal[,] values, Column[] columns, string[] objectNames, int chartIndex)
        {
            // With no labels, the method returns before any font conversion or text measurement.
            if (_descriptions[chartIndex].LabelType == Interfaces.ChartLabelType.None)
            {
                return new SizeF(0, 0);
            }
            // Index 0 counts columns and index 1 counts objects, matching the loops and the
            // values[column, obj] access below.
            Shared.PairOf<int> valueCount = GetValueCount(_descriptions[chartIndex].Type, values.GetLength(0), values.GetLength(1), _descriptions[chartIndex].SingleObjects);
            // The label type decides how many entries appear. For example, 3 columns by 4 objects
            // gives 3 lines for Captions, 4 lines for Objects and 12 lines for Values.
            switch (_descriptions[chartIndex].LabelType)
            {
                    //if the LabelType == ColumnName: then no more than 1 entry for each x-column
                case Interfaces.ChartLabelType.Captions:
                    // Captions depend only on the column, so the object dimension is cut to at
                    // most one pass.
                    valueCount[1] = Math.Min(valueCount[1], 1);
                    break;
                    //if the LabelType == ObjectName: then no more than 1 entry for each object
                case Interfaces.ChartLabelType.Objects:
                    // Object names depend only on the object, so the column dimension is cut to at
                    // most one pass.
                    valueCount[0] = Math.Min(valueCount[0], 1);
                    break;
            }
            SizeF labelSize = new SizeF(0, 0);
            // The font size is brought to pixels. A Geo size is first turned into layout units,
            // then layout into clip-box pixels; the second check sees the Fixation set by the
            // first, so a Geo font goes through both steps. A Pixel font is left unchanged.
            Shared.FontDescription font = _descriptions[chartIndex].LabelFont;
            // layout
            if (font.Fixation == Shared.SizeFixationType.Geo)
            {
                font.Size = (float)Map.GeoToLayout(_drawManager.Transformation, font.Size);
                font.Fixation = Shared.SizeFixationType.Layout;
            }
            // pixel
            if (font.Fixation == Shared.SizeFixationType.Layout)
            {
                // A square size is converted and its height taken as the font's pixel size.
                font.Size = _drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(font.Size, font.Size)).Height;
                font.Fixation = Shared.SizeFixationType.Pixel;
            }
            // One line is the font size divided by 0.9, so the glyphs fill 90 percent of a line. A
            // 9 px font gives 10 px lines and a 10 px width margin.
            float heightUnit = font.Size / 0.9f;
            float minWidth = heightUnit;
            // Columns form the outer loop and objects the inner one. Each pass adds one line, so
            // the height is lines times heightUnit.
            for (int column = 0; column < valueCount[0]; column++)
                for (int obj = 0; obj < valueCount[1]; obj++)
            {
                    string labelString;
                switch (_descriptions[chartIndex].LabelType)
                {
                    case Interfaces.ChartLabelType.Captions :
                            // Fallback order for captions: an explicit ColumnCaptions entry, then
                            // the column's Name, then the 1-based column number. Column 0 with
                            // neither gives "1".
                            if (_descriptions[chartIndex].ColumnCaptions != null && _descriptions[chartIndex].ColumnCaptions.Length > column && _descriptions[chartIndex].ColumnCaptions[column] != null)
                            {
                                labelString = _descriptions[chartIndex].ColumnCaptions[column];
                            }
                            else if(columns != null && columns.Length > column && columns[column] != null)
                            {
                                labelString = columns[column].Name;
                            }
                            else
                            {
                                labelString = (column + 1).ToString();
                            }
                        break;
                    case Interfaces.ChartLabelType.Objects :
                            // Uses the object name if one exists for this index, otherwise the
                            // 1-based object number.
                            if (objectNames != null && objectNames.Length > obj && objectNames[obj] != null)
                            {
                                labelString = objectNames[obj];
                            }
                            else
                            {
                                labelString = (obj + 1).ToString();
                            }
                        break;
                    case Interfaces.ChartLabelType.Values:
                    default :
                            // Values, and any other label type, format the raw value with the
                            // column's Format when a column object exists; otherwise the decimal's
                            // own ToString is used. No prefix or suffix is added here, unlike the
                            // axis labels.
                            if (columns != null && columns.Length > column && columns[column] != null)
                            {
                                labelString = columns[column].Format(values[column,obj]);
                            }
                            else
                            {
                                labelString = values[column, obj].ToString();
                            }
                        break;
                }
                    // The height always grows by one line. The width only grows when this string
                    // plus the margin is wider than any earlier one.
                    labelSize.Height += heightUnit;
                    labelSize.Width = Math.Max(labelSize.Width, minWidth + _drawManager.StringWidth(labelString, font));
                }
            return labelSize;
        }
        /// <summary>
        /// Returns the pixel bounding box of all axis labels along the side given by faceDirection.
        /// The rectangle is padded first, then split into equal slots, one label is placed at each
        /// label's slot centre, and the measured boxes are merged. The method only reads cd.
        /// </summary>
        Shared.RectF GetChartAxisLabelRect(Shared.RectF chartRect, decimal[,] values, Column[] columns, ref Interfaces.ChartDescription cd, Interfaces.ChartFaceDirection faceDirection, SizeF pixelSize, string[] objectNames)
        {
            
            // each entry represents the number of objects / nr of columns that should be drawn at the axis. The numbers may differ from values.GetLength() because sum-up chart
            // do not show columns. Usually recalculation should reveal values.GetLength()
            Shared.PairOf<int> valueCount = GetValueCount(cd.Type, values.GetLength(0), values.GetLength(1), cd.SingleObjects);
            // determines the recalculation of the chart rectangle. in case of stacked-bars there is only one dimension indicated
            // however, two dimension have to be adjusted because of the spaces in between
            // ony one dimension are non-zero? otherwise any other value than 1 would raise a IndexOutOfBounds in AdjustRectangle...
            int largerDimension = 0;
            // The number of slots a single label spans. Half of it is added to centre the label
            // over those slots.
            int smallerDimension = 0;
            // The number of slots one object group moves along the axis. It stays at 2 unless the
            // chart type sets it.
            int objectAdvance = 2;
            Shared.PairOf<int> axisCountOfLabels = valueCount;// the number of objects / columns which are included in the current chart. Only half of the entries can be non-one
                //depending on the current chart type (clustered/stacked/sumup)
                // DEPRICATED AS SOON AS LABELS NOT ONLY DRAWN AT THE X-AXIS:
                switch (cd.Type)
                {
                    // Clustered types keep one group of columns per object, with one empty slot
                    // between groups.
                    case Interfaces.ChartType.Bar_Blue:
                    case Interfaces.ChartType.Bar_Green:
                    case Interfaces.ChartType.ClusteredLine_Blue_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Blue_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Green_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Green_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Red_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Red_FrontToBack:
                        // Example: 3 columns and 4 objects give 3*4 + 4 - 1 = 15 slots, and each
                        // group starts 4 slots after the previous one.
                        largerDimension = valueCount[0] * valueCount[1] + valueCount[1] - 1;
                        objectAdvance = valueCount[0] + 1;
                        if (cd.XAxisLabelType == Interfaces.ChartLabelType.Objects)
                        {
                            // With object labels, each group gets one label spanning all its
                            // columns. With 3 columns the centre is obj*4 + 1.5.
                            axisCountOfLabels[0] = 1;
                            smallerDimension = valueCount[0];
                        }
                        else
                        {
                            // Otherwise each column of each group gets its own one-slot label,
                            // centred at obj*objectAdvance + column + 0.5.
                            smallerDimension = 1;
                        }
                        break;
                    case Interfaces.ChartType.Line_Blue:
                    case Interfaces.ChartType.Line_Green:
                        // Line charts use one slot per column. Only the first object's labels are
                        // placed, so the offsets are column + 0.5.
                        largerDimension = valueCount[0];
                        axisCountOfLabels[1] = 1;
                        smallerDimension = 1;
                        break;
                    case Interfaces.ChartType.StackedBar_Blue:
                    case Interfaces.ChartType.SummedLine_Green_BackToFront:
                    case Interfaces.ChartType.SummedLine_Green_FrontToBack:
                    case Interfaces.ChartType.SummedLine_Red_BackToFront:
                    case Interfaces.ChartType.SummedLine_Red_FrontToBack:
                    case Interfaces.ChartType.SummedLine_Yellow_BackToFront:
                    case Interfaces.ChartType.SummedLine_Yellow_FrontToBack:
                        // Stacked and summed types collapse the columns into one label per object,
                        // with a gap slot between objects. For 4 objects that is 7 slots, with
                        // centres at 0.5, 2.5, 4.5 and 6.5 using the default advance of 2.
                        largerDimension = 2 * valueCount[1] - 1;
                        axisCountOfLabels[0] = 1;
                        smallerDimension = 1;
                        break;
                    default :
                        // Other types use one slot per entry and place every column and object
                        // label, with the default advance of 2 and a span of one slot.
                        largerDimension = valueCount[0] * valueCount[1];
                        smallerDimension = 1;
                        break;
                }
                // The padding is applied before the slot length is taken, so the labels line up
                // with the padded bars or lines rather than with the full rectangle.
                AdjustRectangleForBase_Pixel(ref chartRect, faceDirection, cd, largerDimension);
                // The same Geo, then Layout, then Pixel conversion as in GetChartLabelSize. Here
                // the pixel size is used only for the half-line shift of the base point.
                Shared.FontDescription font = cd.LabelFont;
                // layout
                if (font.Fixation == Shared.SizeFixationType.Geo)
                {
                    font.Size = (float)Map.GeoToLayout(_drawManager.Transformation, font.Size);
                    font.Fixation = Shared.SizeFixationType.Layout;
                }

                // pixel
                if (font.Fixation == Shared.SizeFixationType.Layout)
                {
                    font.Size = _drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(font.Size, font.Size)).Height;
                    font.Fixation = Shared.SizeFixationType.Pixel;
                }
                float heightUnit = font.Size / 0.9f;

                // This becomes the slot length in pixels: the padded extent along the axis divided
                // by largerDimension. For example, 300 px over 15 slots gives 20 px per slot.
                float labelPosition = 0;
                PointF labelBasePoint = new PointF();
                // The accumulator starts inverted, with left and top at float.MaxValue and right
                // and bottom at float.MinValue. If no label is produced, it is returned unchanged.
                Shared.RectF possibleBoundingRect = new Shared.RectF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
                
                switch (faceDirection)
                {
                    // top / front
                    case Interfaces.ChartFaceDirection.Up:
                        // Up: labels start just below the bottom edge, a twentieth of the pixel
                        // height down, and half a line to the right of the left edge.
                        labelBasePoint.X = chartRect.Left + 0.5f * heightUnit;
                        labelBasePoint.Y = chartRect.Bottom + 0.05f * pixelSize.Height;
                        labelPosition = chartRect.AbsWidth / largerDimension;
                        break;
                    // (down / back) implies BackToFront order
                    case Interfaces.ChartFaceDirection.Down:
                        // Down: labels start just above the top edge and half a line to the left
                        // of the left edge.
                        labelBasePoint.X = chartRect.Left - 0.5f * heightUnit;
                        labelBasePoint.Y = chartRect.Top - 0.05f * pixelSize.Height;
                        labelPosition = chartRect.AbsWidth / largerDimension;
                        break;
                    case Interfaces.ChartFaceDirection.Right:
                        // Right and Left: labels start a twentieth of the pixel width outside the
                        // vertical edge, at the top, and step downward along the height.
                        labelBasePoint.X = chartRect.Right + 0.05f * pixelSize.Width;
                        labelBasePoint.Y = chartRect.Top;
                        labelPosition = chartRect.AbsHeight / largerDimension;
                        break;
                    case Interfaces.ChartFaceDirection.Left:
                        labelBasePoint.X = chartRect.Left - 0.05f * pixelSize.Width;
                        labelBasePoint.Y = chartRect.Top;
                        labelPosition = chartRect.AbsHeight / largerDimension;
                        break;

                }
                // omitted for ObjectName => axisCountOfLabels == 1
                for (int obj = 0; obj < axisCountOfLabels[1]; obj++)
                    for (int column = 0; column < axisCountOfLabels[0]; column++)
                    {
                        // label position is handed over to DrawManager in map coordinates
                        string columnLabel;
                        // Label text uses the same fallbacks as GetChartLabelSize, but selected by
                        // XAxisLabelType.
                        if (cd.XAxisLabelType == Interfaces.ChartLabelType.Captions)
                        {
                            if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > column && cd.ColumnCaptions[column] != null)
                            {
                                columnLabel = cd.ColumnCaptions[column];
                            }
                            else if (columns != null && columns.Length > column && columns[column] != null)
                            {
                                columnLabel = columns[column].Name;
                            }
                            else 
                            {
                                columnLabel = (column + 1).ToString();
                            }
                        }
                        else if (cd.XAxisLabelType == Interfaces.ChartLabelType.Objects)
                        {
                            if (objectNames != null && objectNames.Length > obj && objectNames[obj] != null)
                            {
                                columnLabel = objectNames[obj];
                            }
                            else
                            {
                                columnLabel = (obj + 1).ToString();
                            }
                        }
                        else
                        {
                            if (columns != null && columns.Length > column && columns[column] != null)
                            {
                                // Value labels on the axis wrap the formatted value in the
                                // column's Prefix and Suffix.
                                columnLabel = columns[column].Prefix + columns[column].Format(values[column, obj]) + columns[column].Suffix;
                            }
                            else
                            {
                                columnLabel = values[column, obj].ToString();
                            }
                        }
                        // Each label starts from the shared base point and moves along the axis by
                        // its slot offset.
                        PointF labelPoint = labelBasePoint;
                        // This is the slot index of the label's centre. Each object advances by
                        // objectAdvance slots, and the half slot centres the label. For
                        // example, with objectAdvance 2, smallerDimension 1, obj 1 and column 0,
                        // the offset is 1*2 + 0 + 0.5 = 2.5 slots.
                        float labelPositionOffset = obj * objectAdvance + column + smallerDimension * 0.5f;
                        switch (faceDirection)
                        {
                            // top / front
                            case Interfaces.ChartFaceDirection.Up:
                                // For example, with 20 px slots and an offset of 2.5, the point
                                // moves 50 px along X. Up and Down move X; Right and Left move Y.
                                labelPoint.X += labelPositionOffset * labelPosition;
                                break;
                            // down / back
                            case Interfaces.ChartFaceDirection.Down:
                                labelPoint.X += labelPositionOffset * labelPosition;
                                break;
                            case Interfaces.ChartFaceDirection.Right:
                                labelPoint.Y += labelPositionOffset * labelPosition;
                                break;
                            case Interfaces.ChartFaceDirection.Left:
                                labelPoint.Y += labelPositionOffset * labelPosition;
                                break;
                        }
                        // for the time being don't draw value on the y-axis
                        // point is in pixels, which should not be changed anymore, therefore it has to be transformed to map coordinates
                        // since we are calculating in pixel, there is no need to consider MapScaling
                        Point pixelLabelPoint = new Point((int)Math.Round(labelPoint.X), (int)Math.Round(labelPoint.Y));
                        // fixates font size using the current map coordinates
                        font = cd.LabelFont;
                        // layout
                        if (font.Fixation == Shared.SizeFixationType.Geo)
                        {
                            font.Size = (float)Map.GeoToLayout(_drawManager.Transformation, font.Size);
                            font.Fixation = Shared.SizeFixationType.Layout;
                        }
                        switch (faceDirection)
                        {
                            // top / front
                            case Interfaces.ChartFaceDirection.Up:
                                {
                                    // upper left corner rotated
                                    Shared.RectF labelRect = GLowLevel.DrawManager.GetLayoutTextBoundingRect(new PointF(0, 0), 315, columnLabel, ContentAlignment.MiddleCenter, font);
                                    // The text box is measured rotated by 315 degrees around the
                                    // origin. Subtracting its right-top corner from the label
                                    // point moves that corner onto the point.
                                    PointF refPoint = new PointF(labelRect.Right, labelRect.Top);
                                    Point labelPointP = _drawManager.LDC.FromClipBoxPixelToLayout(pixelLabelPoint);
                                    // The corner offset is rounded because labelPointP is an
                                    // integer Point.
                                    labelPointP.X -= (int)System.Math.Round(refPoint.X);
                                    labelPointP.Y -= (int)System.Math.Round(refPoint.Y);

                                    // All four edges are shifted by the same amount, so the box
                                    // keeps its measured size.
                                    labelRect.Left += labelPointP.X;
                                    labelRect.Right += labelPointP.X;
                                    labelRect.Top += labelPointP.Y;
                                    labelRect.Bottom += labelPointP.Y;

                                    // The placed box is converted back to pixels before merging,
                                    // so the result uses the same units as chartRect.
                                    possibleBoundingRect = possibleBoundingRect.CombineP(_drawManager.LDC.FromLayoutToClipBoxPixel(labelRect));
                                    break;
                                }
                            // down / back
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    // lower right corner rotated
                                    Shared.RectF labelRect = GLowLevel.DrawManager.GetLayoutTextBoundingRect(new PointF(0, 0), 315, columnLabel, ContentAlignment.MiddleCenter, font);
                                    // Down uses the same rotated measurement but anchors the box's
                                    // left-bottom corner on the label point.
                                    PointF refPoint = new PointF(labelRect.Left, labelRect.Bottom);
                                    Point labelPointP = _drawManager.LDC.FromClipBoxPixelToLayout(pixelLabelPoint);
                                    labelPointP.X -= (int)System.Math.Round(refPoint.X);
                                    labelPointP.Y -= (int)System.Math.Round(refPoint.Y);

                                    labelRect.Left += labelPointP.X;
                                    labelRect.Right += labelPointP.X;
                                    labelRect.Top += labelPointP.Y;
                                    labelRect.Bottom += labelPointP.Y;

                                    possibleBoundingRect = possibleBoundingRect.CombineP(_drawManager.LDC.FromLayoutToClipBoxPixel(labelRect));
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    // centre left
                                    Point labelPointP = _drawManager.LDC.FromClipBoxPixelToLayout(pixelLabelPoint);
                                    // Side labels are not rotated. They are measured directly at
                                    // the label point with MiddleLeft alignment, so no corner
                                    // shift is needed.
                                    Shared.RectF labelRect = GLowLevel.DrawManager.GetLayoutTextBoundingRect((PointF)labelPointP, 0, columnLabel, ContentAlignment.MiddleLeft, font);
                                    possibleBoundingRect = possibleBoundingRect.CombineP(_drawManager.LDC.FromLayoutToClipBoxPixel(labelRect));
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                                {
                                    Point labelPointP = _drawManager.LDC.FromClipBoxPixelToLayout(pixelLabelPoint);
                                    // The Right case measures at the point with MiddleRight
                                    // alignment.
                                    Shared.RectF labelRect = GLowLevel.DrawManager.GetLayoutTextBoundingRect((PointF)labelPointP, 0, columnLabel, ContentAlignment.MiddleRight, font);
                                    possibleBoundingRect = possibleBoundingRect.CombineP(_drawManager.LDC.FromLayoutToClipBoxPixel(labelRect));
                                    break;
                                }
                        }
                    }
                // The merged box of all labels, in pixels. The padding applied to the local
                // chartRect is not returned.
                return possibleBoundingRect;
        }

        /// <summary>
        /// Narrows chartRect in place, in pixel coordinates where Top is above Bottom in value, so
        /// that there is padding at both ends of the axis. barCount is the slot count from the
        /// caller. When DrawBase or DrawYAxis is set, listed bar and line types pad and return at
        /// once; otherwise only the back-to-front line types get a smaller trim.
        /// </summary>
        static void AdjustRectangleForBase_Pixel(ref Shared.RectF chartRect, Interfaces.ChartFaceDirection faceDirection, Interfaces.ChartDescription cd, int barCount)
        {
            // Either flag selects the larger padding.
            if (cd.DrawBase || cd.DrawYAxis)
            {
                switch (cd.Type)
                {
                    case Interfaces.ChartType.Pie_Blue:
                    case Interfaces.ChartType.Pie_Green:
                    case Interfaces.ChartType.Pie_Red:
                    case Interfaces.ChartType.Pie_Yellow:
                    case Interfaces.ChartType.Pie_Blue_012:
                    case Interfaces.ChartType.Pie_Blue_345:
                    case Interfaces.ChartType.Pie_Green_012:
                    case Interfaces.ChartType.Pie_Green_345:
                        {
                            // Pies leave the inner switch unchanged and then reach the second
                            // switch, which does not list them, so their rectangle is left
                            // unchanged.
                            break;
                        }
                    case Interfaces.ChartType.Bar_Blue:
                    case Interfaces.ChartType.Bar_Green:
                    case Interfaces.ChartType.StackedBar_Blue:
                        switch (faceDirection)
                        {
                            // down / back - str
                            case Interfaces.ChartFaceDirection.Up:
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    // Bars: one extra slot's worth is split evenly between the two
                                    // ends. For example, 300 px and 5 bars give 50 px, so 25 px is
                                    // taken from each side and 250 px remains.
                                    float padding = chartRect.AbsWidth / (barCount + 1);
                                    chartRect.Left += padding / 2;
                                    chartRect.Right -= padding / 2;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (barCount + 1);
                                    chartRect.Top += padding / 2;
                                    chartRect.Bottom -= padding / 2;
                                    break;
                                }
                        }
                        // Returning here keeps the second switch below from trimming again.
                        return;
                    case Interfaces.ChartType.ClusteredLine_Blue_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Green_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Red_BackToFront:
                    case Interfaces.ChartType.SummedLine_Green_BackToFront:
                    case Interfaces.ChartType.SummedLine_Red_BackToFront:
                    case Interfaces.ChartType.SummedLine_Yellow_BackToFront:
                        switch (faceDirection)
                        {
                            // down / back - starts at left margin
                            case Interfaces.ChartFaceDirection.Up:
                                {
                                    // Back-to-front lines reserve two slots' worth, split 0.75 and
                                    // 1.25 between the ends. For example, 300 px and 4 slots give
                                    // 50 px: Left moves in 37.5 px and Right 62.5 px, leaving 200
                                    // px.
                                    float padding = chartRect.AbsWidth / (barCount + 2);
                                    chartRect.Right -= padding * 1.25f;
                                    chartRect.Left += padding * 0.75f;
                                    break;
                                }
                            // up / front - starts at right margin
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    float padding = chartRect.AbsWidth / (barCount + 2);
                                    // Down swaps which end gets the larger share.
                                    chartRect.Right -= padding * 0.75f;
                                    chartRect.Left += padding * 1.25f;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                                {
                                    float padding = chartRect.AbsHeight / (barCount + 2);
                                    // The vertical cases apply the same split to Top and Bottom;
                                    // Left swaps the ends relative to Right.
                                    chartRect.Top += padding * 0.75f;
                                    chartRect.Bottom -= padding * 1.25f;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (barCount + 2);
                                    chartRect.Top += padding * 1.25f;
                                    chartRect.Bottom -= padding * 0.75f;
                                    break;
                                }
                        }
                        return;
                    case Interfaces.ChartType.ClusteredLine_Blue_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Green_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Red_FrontToBack:
                    case Interfaces.ChartType.SummedLine_Green_FrontToBack:
                    case Interfaces.ChartType.SummedLine_Red_FrontToBack:
                    case Interfaces.ChartType.SummedLine_Yellow_FrontToBack:
                        switch (faceDirection)
                        {
                            // down / back
                            case Interfaces.ChartFaceDirection.Up:
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    // Front-to-back lines reserve two slots' worth, split evenly:
                                    // one padding at each end.
                                    float padding = chartRect.AbsWidth / (barCount + 2);
                                    chartRect.Right -= padding;
                                    chartRect.Left += padding;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (barCount + 2);
                                    chartRect.Top += padding;
                                    chartRect.Bottom -= padding;
                                    break;
                                }
                        }
                        return;
                }
            }
            // Without base or axis, only back-to-front line types are trimmed, and only at one
            // end, by half of extent/(barCount + 0.5). For example, 300 px and 4 slots give about
            // 33.3 px.
            switch (cd.Type)
            {
                case Interfaces.ChartType.ClusteredLine_Blue_BackToFront:
                case Interfaces.ChartType.ClusteredLine_Green_BackToFront:
                case Interfaces.ChartType.ClusteredLine_Red_BackToFront:
                case Interfaces.ChartType.SummedLine_Green_BackToFront:
                case Interfaces.ChartType.SummedLine_Red_BackToFront:
                case Interfaces.ChartType.SummedLine_Yellow_BackToFront:
                    switch (faceDirection)
                    {
                        // top / front
                        case Interfaces.ChartFaceDirection.Up:
                            {
                                // Up trims the right end; Down trims the left; Right trims the
                                // bottom; Left trims the top.
                                float padding = chartRect.AbsWidth / (barCount + 0.5f);
                                chartRect.Right -= padding / 2;
                                break;
                            }
                        // down / back
                        case Interfaces.ChartFaceDirection.Down:
                            {
                                float padding = chartRect.AbsWidth / (barCount + 0.5f);
                                chartRect.Left += padding / 2;
                                break;
                            }
                        case Interfaces.ChartFaceDirection.Right:
                            {
                                float padding = chartRect.AbsHeight / (barCount + 0.5f);
                                chartRect.Bottom -= padding / 2;
                                break;
                            }
                        case Interfaces.ChartFaceDirection.Left:
                            {
                                float padding = chartRect.AbsHeight / (barCount + 0.5f);
                                chartRect.Top += padding / 2;
                                break;
                            }
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies the same padding scheme in layout coordinates. Only DrawBase selects the larger
        /// padding, and only Bar and clustered-line types are handled. In the vertical cases Top is
        /// decreased and Bottom increased, the opposite sign to AdjustRectangleForBase_Pixel, so
        /// keep this convention when editing either method.
        /// </summary>
        internal static void AdjustRectangleForBase_Layout(ref Shared.RectF chartRect, Interfaces.ChartFaceDirection faceDirection, Interfaces.ChartDescription cd, int valueCount)
        {
            if (cd.DrawBase)
            {
                switch (cd.Type)
                {
                    // With DrawBase set, any unlisted type, including stacked bars and summed
                    // lines, returns unchanged without reaching the second switch.
                    default :
                        return;
                    case Interfaces.ChartType.Bar_Blue:
                    case Interfaces.ChartType.Bar_Green:
                        switch (faceDirection)
                        {
                            // down / back - str
                            case Interfaces.ChartFaceDirection.Up:
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    // Bars: half a slot's padding at each end of the horizontal
                                    // extent, with slot count valueCount + 1.
                                    float padding = chartRect.AbsWidth / (valueCount + 1);
                                    chartRect.Left += padding / 2;
                                    chartRect.Right -= padding / 2;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (valueCount + 1);
                                    // The vertical bar case moves Top and Bottom by half a padding
                                    // each, using layout signs.
                                    chartRect.Top -= padding / 2;
                                    chartRect.Bottom += padding / 2;
                                    break;
                                }
                        }
                        return;
                    case Interfaces.ChartType.ClusteredLine_Blue_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Green_BackToFront:
                    case Interfaces.ChartType.ClusteredLine_Red_BackToFront:
                        switch (faceDirection)
                        {
                            // down / back - starts at left margin
                            case Interfaces.ChartFaceDirection.Up:
                                {
                                    // Back-to-front lines: 0.75 and 1.25 paddings at the two ends,
                                    // with the ends swapped between Up and Down.
                                    float padding = chartRect.AbsWidth / (valueCount + 2);
                                    chartRect.Right -= padding * 1.25f;
                                    chartRect.Left += padding * 0.75f;
                                    break;
                                }
                            // up / front - starts at right margin
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    float padding = chartRect.AbsWidth / (valueCount + 2);
                                    chartRect.Right -= padding * 0.75f;
                                    chartRect.Left += padding * 1.25f;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                                {
                                    float padding = chartRect.AbsHeight / (valueCount + 2);
                                    // The vertical back-to-front cases split the same way, with
                                    // layout signs.
                                    chartRect.Top -= padding * 0.75f;
                                    chartRect.Bottom += padding * 1.25f;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (valueCount + 2);
                                    chartRect.Top -= padding * 1.25f;
                                    chartRect.Bottom += padding * 0.75f;
                                    break;
                                }
                        }
                        return;
                    case Interfaces.ChartType.ClusteredLine_Blue_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Green_FrontToBack:
                    case Interfaces.ChartType.ClusteredLine_Red_FrontToBack:
                        switch (faceDirection)
                        {
                            // down / back
                            case Interfaces.ChartFaceDirection.Up:
                            case Interfaces.ChartFaceDirection.Down:
                                {
                                    // Front-to-back lines: one padding of extent/(valueCount + 2)
                                    // at each end.
                                    float padding = chartRect.AbsWidth / (valueCount + 2);
                                    chartRect.Right -= padding;
                                    chartRect.Left += padding;
                                    break;
                                }
                            case Interfaces.ChartFaceDirection.Right:
                            case Interfaces.ChartFaceDirection.Left:
                                {
                                    float padding = chartRect.AbsHeight / (valueCount + 2);
                                    chartRect.Top -= padding;
                                    chartRect.Bottom += padding;
                                    break;
                                }
                        }
                        return;
                }
            }
            // Without a base, only the back-to-front clustered line types are trimmed, by half of
            // extent/(valueCount + 0.5) at one end; summed lines are not listed here.
            switch (cd.Type)
            {
                case Interfaces.ChartType.ClusteredLine_Blue_BackToFront:
                case Interfaces.ChartType.ClusteredLine_Green_BackToFront:
                case Interfaces.ChartType.ClusteredLine_Red_BackToFront:
                    switch (faceDirection)
                    {
                        // top / front
                        case Interfaces.ChartFaceDirection.Up:
                            {
                                float padding = chartRect.AbsWidth / (valueCount + 0.5f);
                                chartRect.Right -= padding / 2;
                                break;
                            }
                        // down / back
                        case Interfaces.ChartFaceDirection.Down:
                            {
                                float padding = chartRect.AbsWidth / (valueCount + 0.5f);
                                chartRect.Left += padding / 2;
                                break;
                            }
                        case Interfaces.ChartFaceDirection.Right:
                            {
                                float padding = chartRect.AbsHeight / (valueCount + 0.5f);
                                // The Right case adds to Bottom and the Left case subtracts from
                                // Top, following this method's layout signs.
                                chartRect.Bottom += padding / 2;
                                break;
                            }
                        case Interfaces.ChartFaceDirection.Left:
                            {
                                float padding = chartRect.AbsHeight / (valueCount + 0.5f);
                                chartRect.Top -= padding / 2;
                                break;
                            }
                    }
                    break;
            }
        }

    }
}
