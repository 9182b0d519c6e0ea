/*
 * Computes the layout-space bounding rectangle of one object's chart (objIndex within chart
 * chartIndex) for six chart families: pie-like, area, cube-count, star or cone, two- or
 * three-column, and single-value scaled charts. Every method first calls CacheExtrema. It then
 * derives a size from MaximumChartSize, converted with Map.GeoToLayout when SizeFixation is Geo,
 * and from the cached _maxima, _minima and _maxSum. It moves the anchor with
 * ChartDrawHelper.AlignLayoutAnchor and builds a RectF whose upper Y bound is the larger Y. Type-
 * and base-dependent margins are added, and when withLabels is set and a label type is chosen, the
 * result is merged with GetChartLabelRectangle through CombineL. Empty cases in the pie and area
 * methods return a zero-size rectangle at the anchor, while those in the count, star and
 * two-column methods return an inverted rectangle with bounds at float.MaxValue and
 * float.MinValue.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer
    {
        /// <summary>
        /// Sine of 60 degrees, about 0.866, which is the height of an equilateral triangle per unit
        /// of side length; it is used to flatten triangular area charts.
        /// </summary>
        private static readonly float SIN_PI_3 = (float)Math.Sin(Math.PI / 3.0);

        /// <summary>
        /// Bounds of one object's pie-family chart: a side length from MaximumChartSize, optionally
        /// scaled by the object's share of the chart's extremes, is halved per type and face
        /// direction, centred on the aligned anchor, padded per type and base, and merged with the
        /// label rectangle.
        /// </summary>
        private RectF GetPieChartRectangle(ref ChartDescription cd, PointF layoutAnchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            // Null columns are skipped; one nonzero value is enough for the chart to be drawn, so
            // the scan stops at the first one.
            bool allZero = true;

            for (int c = 0; c < _columns[chartIndex].Length; c++)
            {
                if (_columns[chartIndex][c] != null &&
                    GetColumnValue(_columns[chartIndex][c], objIndex) != 0)
                {
                    allZero = false;
                    break;
                }
            }

            if (allZero)
            {
                // All values are zero: a zero-size rectangle at the unaligned anchor, with no
                // label area.
                return new RectF(layoutAnchor.X, layoutAnchor.Y, layoutAnchor.X, layoutAnchor.Y);
            }


            // Stays 1 unless the comparison is Global, so InRow and the other compare types always
            // get the full MaximumChartSize.
            float sizeFactor = 1.0f;

            // evtl. Größenfaktor ermitteln.
            if (cd.CompareType == ChartCompareType.Global)
            {
                switch (cd.Type)
                {
                    case ChartType.NorthPole:
                    case ChartType.TwinPole:
                    case ChartType.TwinPole_Balks:
                    case ChartType.NorthPole3D:
                    case ChartType.TwinPole3D:
                    case ChartType.TwinPole_Balks3D:
                        {
                            // Here sum takes the largest absolute value among this object's
                            // columns, and maxCubes the largest magnitude that any column reaches
                            // in the cached extrema.
                            decimal sum = 0.0M;
                            decimal maxCubes = 0.0M;
                            for (int c = 0; c < _columns[chartIndex].Length; c++)
                            {
                                if (_columns[chartIndex][c] != null)
                                {
                                    sum = Math.Max(sum, Math.Abs(GetColumnValue(_columns[chartIndex][c], objIndex)));
                                    maxCubes = Math.Max(maxCubes, this._maxima[chartIndex][c]);
                                    maxCubes = Math.Max(maxCubes, -this._minima[chartIndex][c]);
                                }
                            }
                            // Example: a largest value of 25 against a chart maximum of 100 gives
                            // sqrt(0.25) = 0.5, so the drawn area, not the side, follows the
                            // value.
                            if (sum <= 0.0M || maxCubes <= 0.0M)
                            {
                                sizeFactor = 0.0f;
                            }
                            else
                            {
                                sizeFactor = (float)Math.Sqrt((double)(sum / maxCubes));
                            }
                            break;
                        }
                    default:
                        {
                            // A non-positive _maxSum yields zero size instead of a division by
                            // zero or a negative ratio.
                            if (_maxSum[chartIndex] <= 0.0M)
                            {
                                sizeFactor = 0.0f;
                            }
                            else
                            {
                                // Adds the absolute values of all columns; for example 36 against
                                // a _maxSum of 144 gives sizeFactor sqrt(0.25) = 0.5.
                                decimal sum = 0.0M;
                                for (int c = 0; c < _columns[chartIndex].Length; c++)
                                {
                                    sum += Math.Abs(GetColumnValue(_columns[chartIndex][c], objIndex));
                                }
                                sizeFactor = (float)Math.Sqrt((double)(sum / _maxSum[chartIndex]));
                            }
                            break;
                        }
                }
            }

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                // Converts the geographic size into layout units, so the chart scales with the map
                // transformation.
                size = (float)Map.GeoToLayout(transformation, size);
            }
            // Taken before sizeFactor is applied, so the twin-pole padding below depends only on
            // the maximum size; a size of 40 gives 8.
            float additional = 0.2f*size;
            size *= sizeFactor;

            SizeF chartSize = new SizeF(size, size);

            switch (cd.Type)
            {
                case ChartType.Egg:
                case ChartType.DicePieces:
                case ChartType.Camembert:
                case ChartType.Egg3D:
                case ChartType.DicePieces3D:
                case ChartType.Camembert3D:
                case ChartType.NorthPole3D:
                case ChartType.TwinPole3D:
                case ChartType.TwinPole_Balks3D:
                    {
                        // These types are flattened by halving the side across the face direction;
                        // a size of 40 facing Left gives 40 × 20.
                        if (cd.FaceDirection == ChartFaceDirection.Left ||
                            cd.FaceDirection == ChartFaceDirection.Right)
                        {
                            chartSize.Height *= 0.5f;
                        }
                        else
                        {
                            chartSize.Width *= 0.5f;
                        }
                        break;
                    }
            }

            // Split types lose half their height again. Camembert, Camembert3D and
            // TwinPole_Balks3D appear in both switches, so a Camembert of size 40 ends at 40 × 10
            // facing Left and at 20 × 20 facing Up.
            switch (cd.Type)
            {
                case ChartType.PieStanding:
                case ChartType.Camembert:
                case ChartType.RingStanding:
                case ChartType.Camembert3D:
                case ChartType.TwinPole_Balks:
                case ChartType.TwinPole_Balks3D:
                    chartSize.Height *= 0.5f; // die zweigeteilten Diagramme bestehen eben aus zwei Haelften
                    break;

                default:
                    break;
            }

            // Alignment uses the unpadded chart size; the padding added next is symmetric around
            // the aligned anchor.
            layoutAnchor = ChartDrawHelper.AlignLayoutAnchor(layoutAnchor, cd.Alignment, chartSize);

            // Kept unpadded as the reference size passed to the label rectangle.
            SizeF baseSize = chartSize;

            switch (cd.Type)
            {
                default:
                    break;

                case ChartType.Pie2D:
                case ChartType.DicePieces:
                case ChartType.Cube3D:
                case ChartType.DicePieces3D:
                    // Padding uses the already scaled size, so small charts get small margins.
                    chartSize.Width += 0.1f * size;
                    chartSize.Height += 0.1f * size;
                    break;

                case ChartType.PieStanding:
                case ChartType.Camembert:
                case ChartType.RingStanding:
                case ChartType.Camembert3D:
                    chartSize.Height += 0.2f * size;
                    break;

                case ChartType.TwinPole:
                case ChartType.TwinPole3D:
                    // Twin poles grow by half of additional on both axes, for example 4 for a
                    // maximum size of 40, whatever the object's value.
                    chartSize.Width += 0.5f * additional;
                    chartSize.Height += 0.5f * additional;
                    break;

                case ChartType.TwinPole_Balks:
                case ChartType.TwinPole_Balks3D:
                    {
                        chartSize.Height += additional;
                        break;
                    }
            }

            // The rectangle is centred on the anchor; the second and fourth arguments are the
            // upper and lower Y bounds, with the upper one at the larger Y.
            RectF r = new RectF(
                layoutAnchor.X - chartSize.Width / 2.0f,
                layoutAnchor.Y + chartSize.Height / 2.0f,
                layoutAnchor.X + chartSize.Width / 2.0f,
                layoutAnchor.Y - chartSize.Height / 2.0f);
            // The base margin extends along the face direction. Face directions not listed leave r
            // unchanged, and types not listed get no base margin.
            if (cd.DrawBase)
            {
                switch (cd.Type)
                {
                    case ChartType.Egg:
                    case ChartType.Egg3D:
                    {
                        switch (cd.FaceDirection)
                        {
                            case ChartFaceDirection.Left:
                            case ChartFaceDirection.Right:
                                r.Left -= 0.1f * size;
                                r.Right += 0.1f * size;
                                break;
                            case ChartFaceDirection.Down:
                            case ChartFaceDirection.Up:
                                r.Bottom -= 0.1f * size;
                                r.Top += 0.1f * size;
                                break;
                        }
                        break;
                    }
                    case ChartType.NorthPole3D:
                    {
                        switch (cd.FaceDirection)
                        {
                            case ChartFaceDirection.Left:
                            case ChartFaceDirection.Right:
                                r.Left -= 0.5f * additional;
                                r.Right += 0.5f * additional;
                                break;
                            case ChartFaceDirection.Down:
                            case ChartFaceDirection.Up:
                                r.Bottom -= 0.5f * additional;
                                r.Top += 0.5f * additional;
                                break;
                        }
                        break;
                    }
                    case ChartType.DicePieces:
                    case ChartType.DicePieces3D:
                    {
                        switch (cd.FaceDirection)
                        {
                            case ChartFaceDirection.Left:
                                // Dice bases are asymmetric: besides 0.15 × size on both ends of
                                // the face axis, one extra 0.05 × size goes on a single side
                                // chosen by the direction.
                                r.Left -= 0.15f * size;
                                r.Right += 0.15f * size;
                                r.Bottom -= 0.05f * size;
                                break;
                            case ChartFaceDirection.Right:
                                r.Left -= 0.15f * size;
                                r.Right += 0.15f * size;
                                r.Top += 0.05f * size;
                                break;
                            case ChartFaceDirection.Up:
                                r.Bottom -= 0.15f * size;
                                r.Top += 0.15f * size;
                                r.Left -= 0.05f * size;
                                break;
                            case ChartFaceDirection.Down:
                                r.Bottom -= 0.15f * size;
                                r.Top += 0.15f * size;
                                r.Right += 0.05f * size;
                                break;
                        }
                        break;
                    }
                    case ChartType.TwinPole3D:
                    {
                        switch (cd.FaceDirection)
                        {
                            case ChartFaceDirection.Left:
                                // Twin-pole 3D bases use the unscaled additional, 0.75 of it on
                                // both ends and 0.25 on one side; with additional at 8 that is 6
                                // and 2.
                                r.Left -= 0.75f * additional;
                                r.Right += 0.75f * additional;
                                r.Bottom -= 0.25f*additional;
                                break;
                            case ChartFaceDirection.Right:
                                r.Left -= 0.75f * additional;
                                r.Right += 0.75f * additional;
                                r.Top += 0.25f*additional;
                                break;
                            case ChartFaceDirection.Up:
                                r.Bottom -= 0.75f * additional;
                                r.Top += 0.75f * additional;
                                r.Left -= 0.25f*additional;
                                break;
                            case ChartFaceDirection.Down:
                            {
                                r.Bottom -= 0.75f * additional;
                                r.Top += 0.75f * additional;
                                r.Right += 0.25f*additional;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            if (withLabels)
            {
                // Labels are only measured when a label or X-axis label type is set. They are
                // sized against the larger unpadded side and placed relative to the padded
                // rectangle.
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, Math.Max(baseSize.Width, baseSize.Height), true, _columns[chartIndex].Length, objIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }

        /// <summary>
        /// Bounds of an area chart: the side is MaximumChartSize times the square root of the
        /// object's absolute sum over _maxSum, converted to layout units when Geo-fixed, flattened
        /// for triangles and centred on the aligned anchor.
        /// </summary>
        private RectF GetAreaChartRectangle(ref ChartDescription cd, PointF layoutAnchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            // falls die Karte für das Wahlergebnis schon berechnet ist, gibt es schon max und min:
            CacheExtrema();
            // A zero _maxSum leaves nothing in this chart with a size, so a point at the anchor is
            // returned.
            if (this._maxSum[chartIndex] == 0.0m)
            {
                return new RectF(layoutAnchor.X, layoutAnchor.Y, layoutAnchor.X, layoutAnchor.Y);
            }

            bool allZero = true;
            for (int c = 0; c < _columns[chartIndex].Length; c++)
            {
                if (_columns[chartIndex][c] != null)
                {
                    // Null entries of nullable columns are skipped rather than counted as zero.
                    if (!_columns[chartIndex][c].IsNullable_Impl || !_columns[chartIndex][c].IsNull_Impl(objIndex))
                    {
                        if (_columns[chartIndex][c].GetValueAsDecimal(objIndex) != 0.0m)
                        {
                            allZero = false;
                            break;
                        }
                    }
                }
            }
            if (allZero)
            {
                return new RectF(layoutAnchor.X, layoutAnchor.Y, layoutAnchor.X, layoutAnchor.Y);
            }

            decimal sum = 0.0m;
            // InRow uses the chart maximum as the sum, so every object with a nonzero value is
            // drawn at full size.
            if (cd.CompareType == ChartCompareType.InRow)
            {
                sum = this._maxSum[chartIndex];
            }
            else
            {
                for (int c = 0; c < _columns[chartIndex].Length; c++)
                {
                    if (_columns[chartIndex][c] != null)
                    {
                        if (!_columns[chartIndex][c].IsNullable_Impl || !_columns[chartIndex][c].IsNull_Impl(objIndex))
                        {
                            sum += Math.Abs(_columns[chartIndex][c].GetValueAsDecimal(objIndex));
                        }
                    }
                }
            }

            float groesse;
            if (this._maxSum[chartIndex] > 0.0m)
            {
                // The square root keeps the area proportional to the sum: a sum of 25 against a
                // _maxSum of 100 with a MaximumChartSize of 40 gives 20.
                groesse = cd.MaximumChartSize * (float)Math.Sqrt((double)(sum / this._maxSum[chartIndex]));
            }
            else
            {
                groesse = 0.0f;
            }

            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                groesse = (float)Map.GeoToLayout(transformation, groesse);
            }

            SizeF areaSize = new SizeF(groesse, groesse);

            // SinPi3 ist aufgrund des 60 Grad-Winkels enthalten
            if (cd.Type == ChartType.AreaPartitionedTriangle || cd.Type == ChartType.AreaStripedTriangle)
            {
                // A side of 10 gives a height of about 8.66.
                areaSize.Height *=  SIN_PI_3;
            }

            // The rectangle below is centred on the moved anchor, with the triangle-flattened
            // height.
            layoutAnchor = ChartDrawHelper.AlignLayoutAnchor(layoutAnchor, cd.Alignment, areaSize);

            RectF r = new RectF(
                layoutAnchor.X - areaSize.Width / 2.0f,
                layoutAnchor.Y + areaSize.Height / 2.0f,
                layoutAnchor.X + areaSize.Width / 2.0f,
                layoutAnchor.Y - areaSize.Height / 2.0f);
            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    int labelCount = _columns[chartIndex].Length;
                    // DragonTooth und CircularBlossom malen nur max. 3 bzw. 4 Labels:
                    if (cd.Type == ChartType.DragonTooth)
                    {
                        labelCount = Math.Min(3, labelCount);
                    }
                    if (cd.Type == ChartType.Blossom)
                    {
                        labelCount = Math.Min(4, labelCount);
                    }
                    // Labels are sized against the area width.
                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, areaSize.Width, true, labelCount, objIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }

        /// <summary>
        /// Bounds of a cube-count chart. Values become whole cubes of UnitsPerCube each, and the
        /// grid side comes from the chart-wide maximum cube count, so all objects share one cube
        /// size. The occupied cells plus depth and base margins give the rectangle.
        /// </summary>
        private RectF GetCountChartRectangle(ref ChartDescription cd, PointF anchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                size = (float)Map.GeoToLayout(transformation, size);
            }

            float unitsPerCube = cd.UnitsPerCube;
            // Zero units per cube falls back to 1, which keeps the divisions below defined.
            if (unitsPerCube == 0.0f)
            {
                unitsPerCube = 1.0f;
            }
            // Only StackedCubeMatrix types sum over all columns; the other types use the first
            // column only.
            int max = (cd.Type == ChartType.StackedCubeMatrix || cd.Type == ChartType.StackedCubeMatrix3D)
                ? _columns[chartIndex].Length
                : 1;

            int cubes = 0;
            int cubesMaxCount = 0;
            for (int i = 0; i < max; i++)
            {
                // Math.Round rounds half to even by default, so 2.5 units become 2 cubes and 3.5
                // become 4. The maximum takes the larger of the column maximum and the negated
                // minimum.
                cubesMaxCount += (int)Math.Round((Math.Max((float)_maxima[chartIndex][i],-(float)_minima[chartIndex][i])) / unitsPerCube);
                if (_columns[chartIndex][i] != null)
                {
                    if (!_columns[chartIndex][i].IsNullable_Impl || !_columns[chartIndex][i].IsNull_Impl(objIndex))
                    {
                        decimal val = _columns[chartIndex][i].GetValueAsDecimal(objIndex);
                        cubes += (int)Math.Round((float)Math.Abs(val) / unitsPerCube);
                    }
                }
            }

            // With no cubes for this object, or none anywhere in the chart, an inverted rectangle
            // is returned.
            if(cubesMaxCount == 0 || cubes == 0)
            {
                return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
            }
            
            int sideLengthX;
            int sideLengthY;
            int stackHeight;
            int Ebenen;
            float cubeSize;

            if (cd.Type == ChartType.LattetoGraphStack)
            {
                // Stack layout: the side is the rounded-up cube root of the maximum count, so the
                // largest object fits a side × side × side block, and cubeSize is additionally
                // divided by sqrt(2).
                sideLengthY = (int) Math.Ceiling(Math.Pow(cubesMaxCount, 1.0/3));
                cubeSize = size/sideLengthY/(float) Math.Sqrt(2);
                // Example: a cubesMaxCount of 20 gives a side of 3. For 7 cubes, rows of 3 give
                // ceil(7/3) = 3 rows, so sideLengthX is 3, stackHeight 3 and Ebenen ceil(3/3) = 1;
                // with a size of 30, cubeSize is about 7.07.
                sideLengthX = Math.Min(sideLengthY, cubes);
                stackHeight = Math.Min(sideLengthY, (cubes + sideLengthY - 1)/sideLengthY);
                Ebenen = (((cubes + sideLengthY - 1)/sideLengthY) + sideLengthY - 1)/sideLengthY;
                // These shifts turn the centre anchor into the lower-left corner that later
                // becomes r.Left and r.Bottom, with a further offset that depends on stackHeight.
                anchor.X -= 0.5f*sideLengthX*cubeSize;
                anchor.Y -= 0.5f*Ebenen*cubeSize;
                anchor.X += 0.5f*(0.5f*stackHeight - 1)*cubeSize;
                anchor.Y += 0.5f*(0.5f*stackHeight - 1)*cubeSize;
                anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment,
                                                           new SizeF(sideLengthX*cubeSize, Ebenen*cubeSize));
            }
            else
            {
                // Flat layout: the side is the rounded-up square root of the maximum count. A
                // maximum of 10 gives a side of 4 and, with a size of 40, a cubeSize of 10; 6
                // cubes then give Ebenen 4 and sideLengthX ceil(6/4) = 2, a 20 × 40 block.
                sideLengthY = (int) Math.Ceiling(Math.Sqrt(cubesMaxCount));
            
                cubeSize = size/sideLengthY;

                Ebenen = Math.Min(sideLengthY, cubes);
                sideLengthX = Math.Min(sideLengthY, (cubes + sideLengthY - 1) / sideLengthY);
                // Flat layouts have one level, which keeps the stackHeight margins below at zero.
                stackHeight = 1;

                anchor.X -= 0.5f*sideLengthX*cubeSize;
                anchor.Y -= 0.5f*Ebenen*cubeSize;

                if (cd.Type == ChartType.LattetoGraphLatte ||
                    cd.Type == ChartType.StackedCubeMatrix3D)
                {
                    // korrektur bei vertikalem WL
                    anchor.X -= 0.25f*cubeSize;
                    anchor.Y -= 0.25f*cubeSize;
                }

                // Alignment receives the occupied block size, and the anchor becomes the
                // rectangle's lower-left corner.
                anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, new SizeF(sideLengthX*cubeSize, Ebenen*cubeSize));
            }

            RectF r = default(RectF);
            r.Left = anchor.X;
            r.Right = sideLengthX*cubeSize + anchor.X;
            r.Bottom = anchor.Y;
            r.Top = anchor.Y + Ebenen*cubeSize;

            // Flat grid types only gain half a cube on each side, and only when a base is drawn.
            if (cd.Type == ChartType.LattetoGraph ||
                cd.Type == ChartType.StackedCubeMatrix)
            {
                if (cd.DrawBase)
                {
                    r.Left = r.Left - 0.5f*cubeSize;
                    r.Right = r.Right + 0.5f*cubeSize;
                }

            }
            else
            {
                // The other types gain half a cube to the right and top, plus (stackHeight − 1)/2
                // cubes to the left and bottom; that last term is zero outside LattetoGraphStack.
                r.Left = r.Left - 0.5f*(stackHeight - 1)*cubeSize;
                r.Right = r.Right + 0.5f*cubeSize;

                r.Top = r.Top + 0.5f*cubeSize;
                r.Bottom = r.Bottom - 0.5f*(stackHeight - 1)*cubeSize;

                if (cd.DrawBase)
                {
                    // The base margin is three quarters of a cube left and right and a quarter
                    // below.
                    r.Left = r.Left - 0.75f*cubeSize;
                    r.Right = r.Right + 0.75f*cubeSize;
                    r.Bottom = r.Bottom - 0.25f*cubeSize;
                }
            }

            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    // The label count is max: all columns for StackedCubeMatrix types, otherwise
                    // 1.
                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, size, true, max, objIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }

        /// <summary>
        /// Bounds of a star or cone chart: the square side is MaximumChartSize times the object's
        /// largest magnitude relative to a maximum chosen by compare type, with an inset term for
        /// oval cones.
        /// </summary>
        private RectF GetStarChartRectangle(ref ChartDescription cd, PointF anchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                size = (float)Map.GeoToLayout(transformation, size);
            }

            //das größte Achsenelement besitzen
            decimal maxAssets = 0;
            // maxAssets becomes the largest absolute value among the object's non-null entries.
            for (int i = 0; i < _columns[chartIndex].Length; i++)
            {
                if (_columns[chartIndex][i] != null)
                {
                    if (!_columns[chartIndex][i].IsNullable_Impl || !_columns[chartIndex][i].IsNull_Impl(objIndex))
                    {
                        decimal val = _columns[chartIndex][i].GetValueAsDecimal(objIndex);
                        maxAssets = Math.Max(maxAssets, Math.Abs(val));
                    }
                }
            }

            decimal maximum = 0;
            // Global compares against the largest magnitude that any column reaches in the cached
            // extrema.
            if (cd.CompareType == ChartCompareType.Global)
            {
                for (int i = 0; i < _maxima[chartIndex].Length; i++)
                {
                    maximum = Math.Max(maximum, _maxima[chartIndex][i]);
                    maximum = Math.Max(maximum, -_minima[chartIndex][i]);
                }
            }
            else if (cd.CompareType == ChartCompareType.InRow)
            {
                // InRow makes the ratio 1 for any object with a nonzero value, so such stars
                // always use the full size.
                maximum = maxAssets;
            }
            else
            {
                // Otherwise each value is first divided by its own column's magnitude, the largest
                // of these ratios is kept, and maximum is set to 1; columns with zero magnitude
                // are skipped.
                maxAssets = 0;
                for (int i = 0; i < _maxima[chartIndex].Length; i++)
                {
                    decimal max = Math.Max(_maxima[chartIndex][i], -_minima[chartIndex][i]);
                    if (max != 0 && _columns[chartIndex][i] != null)
                    {
                        if (!_columns[chartIndex][i].IsNullable_Impl || !_columns[chartIndex][i].IsNull_Impl(objIndex))
                        {
                            decimal val = _columns[chartIndex][i].GetValueAsDecimal(objIndex);
                            maxAssets = Math.Max(maxAssets, Math.Abs(val/max));
                        }
                    }
                }
                maximum = 1;
            }

            // Division
            if (maximum == 0)
            {
                // A zero maximum returns the same inverted rectangle as the other empty cases.
                return new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
            }

            // cone line thickness:
            float lineWidth = Math.Min(0.1f, 1.0f / _columns[chartIndex].Length) * size;

            // cone angle correction, for corner radius values

            float alpha = 0;
            // lineWidth is 0.1 × size up to 10 columns and size/n beyond, for example 0.05 × size
            // for 20 columns. Only oval cones with more than two columns get alpha; with 4 columns
            // the angle is π/2 − π/4, its tangent is 1, and alpha is half the line width.
            if (cd.Type == ChartType.ConeChartOval && _columns[chartIndex].Length > 2)
            {
                // this is the angle between cone pitch angle and the circle segment tangent
                alpha =
                    (float)
                    (Math.PI/2.0 -
                     Math.PI / _columns[chartIndex].Length);

                // interpolate the overall star size in between the inner and outer cone radius
                alpha = 0.5f*lineWidth*(float) Math.Tan(alpha);
            }

            SizeF starSize;
            if (cd.Type == ChartType.ConeChartOval)
            {
                // A zero ratio still leaves 2·alpha, and a ratio of 1 gives size. With a size of
                // 40 and 4 columns (line width 4, alpha 2), a ratio of 0.5 gives 36 × 0.5 + 4 =
                // 22.
                starSize = new SizeF((size - 2*alpha)*((float) (maxAssets/maximum)) + 2*alpha,
                                     (size - 2*alpha)*((float) (maxAssets/maximum)) + 2*alpha);
            }
            else
            {
                starSize = new SizeF(size*(float)(maxAssets/maximum), size*(float)(maxAssets/maximum));
            }

            anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, starSize);

            RectF r = new RectF(anchor.X - starSize.Width/2.0f, anchor.Y + starSize.Height/2.0f, 
                anchor.X + starSize.Width/2.0f, anchor.Y - starSize.Height/2.0f);
            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    // Labels are sized against the star width.
                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, starSize.Width, true, _columns[chartIndex].Length, objIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }

        /// <summary>
        /// Bounds of a two- or three-column chart: column 0 sets the width, column 1 the breadth
        /// and, for Statistik3D with a third column, column 2 a depth that widens every side by a
        /// quarter of it. The scale depends on the compare type.
        /// </summary>
        private RectF GetKlaiberChartRectangle(ref ChartDescription cd, PointF anchor, int chartIndex, int objIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                size = (float)Map.GeoToLayout(transformation, size);
            }

            // need at least two columns
            if (_columns[chartIndex].Length < 2)
            {
                // Fewer than two columns cannot be drawn, so an inverted rectangle is returned.
                return new RectF(
                    float.MaxValue,
                    float.MinValue,
                    float.MinValue,
                    float.MaxValue);
            }

            float width = 0;
            float breadth = 0;
            float depth = 0;

            if (cd.CompareType == ChartCompareType.Global)
            {
                // in diesem fall wird das maximum ueber beide spalten ermittelt:
                decimal max2 = Math.Max(_maxima[chartIndex][0], _maxima[chartIndex][1]);
                max2 = Math.Max(max2, -_minima[chartIndex][0]);
                max2 = Math.Max(max2, -_minima[chartIndex][1]);

                // The third column only enters the shared maximum for Statistik3D.
                if (_maxima[chartIndex].Length > 2 && cd.Type == ChartType.Statistik3D)
                {
                    max2 = Math.Max(max2, _maxima[chartIndex][2]);
                    max2 = Math.Max(max2, -_minima[chartIndex][2]);
                }

                // With no magnitude in either column, the same inverted rectangle is returned.
                if (max2 == 0)
                {
                    return new RectF(
                        float.MaxValue,
                        float.MinValue,
                        float.MinValue,
                        float.MaxValue);
                }

                decimal value0 = GetColumnValue(_columns[chartIndex][0], objIndex);
                // Example: values of 30 and 60 with a shared maximum of 120 and a size of 40 give
                // a width of 10 and a breadth of 20.
                width = (float)(Math.Abs(value0) / max2) * size;

                decimal value1 = GetColumnValue(_columns[chartIndex][1], objIndex);
                breadth = (float)(Math.Abs(value1) / max2) * size;

                if (_columns[chartIndex].Length > 2 && cd.Type == ChartType.Statistik3D)
                {
                    decimal value2 = GetColumnValue(_columns[chartIndex][2], objIndex);
                    depth = (float)(Math.Abs(value2) / max2) * size;
                }

            }
            else if (cd.CompareType == ChartCompareType.InRow)
            {
                // in diesem fall wird das maximum ueber das zu zeichnende objekt ermittelt:
                decimal value0 = GetColumnValue(_columns[chartIndex][0], objIndex);
                decimal value1 = GetColumnValue(_columns[chartIndex][1], objIndex);
                decimal value2 = 0;

                // The object's own largest magnitude sets the scale, so its longest side is always
                // size: values of 30 and 60 with a size of 40 give 20 × 40.
                decimal max2 = Math.Max(Math.Abs(value0), Math.Abs(value1));

                if (_columns[chartIndex].Length > 2 && cd.Type == ChartType.Statistik3D)
                {
                    value2 = GetColumnValue(_columns[chartIndex][2], objIndex);
                    max2 = Math.Max(max2, Math.Abs(value2));
                }

                if (max2 == 0)
                {
                    return new RectF(
                        float.MaxValue,
                        float.MinValue,
                        float.MinValue,
                        float.MaxValue);
                }

                width = (float)(Math.Abs(value0) / max2) * size;
                breadth = (float)(Math.Abs(value1) / max2) * size;

                if (_columns[chartIndex].Length > 2 && cd.Type == ChartType.Statistik3D)
                {
                    depth = (float) (Math.Abs(value2)/max2)*size;
                }
            }
            else
            {
                // anscheinend wird spaltenweise verglichen
                // im vergleich mit anderen kreisdiagrammen sind sie durch das maximum der spalte gezeichnet

                // spalte 0:
                decimal max0 = Math.Max(_maxima[chartIndex][0], -_minima[chartIndex][0]);
                // Each side is scaled by its own column; a column without magnitude keeps its side
                // at 0 instead of dividing by zero.
                if (max0 > 0)
                {
                    decimal value0 = GetColumnValue(_columns[chartIndex][0], objIndex);
                    width = (float)(Math.Abs(value0) / max0) * size;
                }

                // spalte 1:
                decimal max1 = Math.Max(_maxima[chartIndex][1], -_minima[chartIndex][1]);
                if (max1 > 0)
                {
                    decimal value1 = GetColumnValue(_columns[chartIndex][1], objIndex);
                    breadth = (float) (Math.Abs(value1) / max1) * size;
                }

                // spalte 2 (in 3D-diagrammen):
                if (_columns[chartIndex].Length > 2 && cd.Type == ChartType.Statistik3D)
                {
                    decimal max2 = Math.Max(_maxima[chartIndex][2], -_minima[chartIndex][2]);
                    if (max2 > 0)
                    {
                        decimal value2 = GetColumnValue(_columns[chartIndex][2], objIndex);
                        depth = (float)(Math.Abs(value2) / max2) * size;
                    }
                }
            }

            // Alignment ignores depth; a quarter of the depth is then added on all four sides
            // around the aligned anchor.
            anchor = ChartDrawHelper.AlignLayoutAnchor(anchor, cd.Alignment, new SizeF(width, breadth));

            RectF r = default(RectF);
            r.Left = anchor.X - width/2.0f - depth/4.0f;
            r.Right = anchor.X + width/2.0f + depth/4.0f;
            r.Bottom = anchor.Y - breadth/2.0f - depth/4.0f;
            r.Top = anchor.Y + breadth/2.0f + depth/4.0f;

            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    // Labels are sized against the largest of the three sides and counted as at
                    // most 2, or 3 for Statistik3D.
                    float maxSize = Math.Max(width, Math.Max(breadth, depth));

                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, maxSize, true,
                                                          Math.Min(_columns[chartIndex].Length,
                                                                   cd.Type == ChartType.Statistik3D ? 3 : 2),
                                                          objIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }

        /// <summary>
        /// Bounds of a single-value chart: only column 0 is read, and the side is scaled against
        /// that column's largest magnitude.
        /// </summary>
        private RectF GetScaledObjectChartRectangle(ref ChartDescription cd, PointF layoutAnchor, int chartIndex, int objectIndex, Transformation transformation, bool withLabels)
        {
            CacheExtrema();

            decimal value = GetColumnValue(_columns[chartIndex][0], objectIndex);

            float size = cd.MaximumChartSize;
            if (cd.SizeFixation == SizeFixationType.Geo)
            {
                size = (float)Map.GeoToLayout(transformation, size);
            }

            decimal max = Math.Max(_maxima[chartIndex][0], -_minima[chartIndex][0]);
            // A zero maximum becomes 1, so the ratio below stays defined.
            if (max == 0)
            {
                max = 1;
            }

            // Größe des Kreises, bzw Radius eines Würfels
            if (cd.Type == ChartType.RegionalAuthorityPerimeterChart)
            {
                // The square root makes the area follow the value, and the cube root below makes
                // the volume follow it: a value of 8 against a maximum of 64 gives 0.354 × size
                // here and 0.5 × size below.
                size *= (float)Math.Sqrt((double)(Math.Abs(value) / max));
            }
            else
            {
                size *= (float)Math.Pow((double)(Math.Abs(value) / max), 1.0/3.0);
            }

            layoutAnchor = ChartDrawHelper.AlignLayoutAnchor(layoutAnchor, cd.Alignment, new SizeF(size, size));

            // Applied after alignment, so the area chart grows by a factor of about 1.06 around
            // the aligned anchor without moving it.
            if (cd.Type == ChartType.RegionalAuthorityAreaChart)
            {
                size *= 1.5f / (float)Math.Sqrt(2.0);
            }
            RectF r = new RectF(layoutAnchor.X - size / 2.0f, layoutAnchor.Y + size / 2.0f, 
                layoutAnchor.X + size / 2.0f, layoutAnchor.Y - size / 2.0f);
            if (withLabels)
            {
                if (cd.LabelType != ChartLabelType.None ||
                    cd.XAxisLabelType != ChartLabelType.None)
                {
                    // A single label is sized against the final side.
                    r = r.CombineL(GetChartLabelRectangle(r, ref cd, size, false, 1, objectIndex, _columns[chartIndex], transformation));
                }
            }

            return r;
        }
    }
}
