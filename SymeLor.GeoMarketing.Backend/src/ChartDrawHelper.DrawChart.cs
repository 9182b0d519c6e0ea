/*
 * Draws a set of charts at one layout point, and draws previews of chart descriptions using sample
 * data. DrawChart walks the instance arrays _descriptions, _chartHelpers, _pixelSizes and
 * _scaleFactors, plus the per-chart arrays from the caller, all by the same index. For each chart
 * it calls the draw method that matches the chart type, passing the type-specific AdditionalCache
 * held in that chart's helper. DrawPreview makes the same calls on its own DrawManager, with
 * sample values between 0 and 1000, matching extremes and newly allocated caches.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Web;
using System.Linq;

using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend {
    internal partial class ChartDrawHelper {
        /// <summary>
        /// Every array argument is indexed by chart position, like _descriptions, so each must have
        /// at least as many entries as there are descriptions. AdditionalCache must already hold
        /// the cache type that each chart's draw method casts it to: PointF[] for line and area
        /// charts, decimal[,] for bars, float[] for pies, a two-element float[][] for segments and
        /// a StarChartHelper for stars.
        /// </summary>
        public void DrawChart(PointF layoutPoint, decimal[][,] values, decimal[][] minima, decimal[][] maxima, decimal[] maxSums, decimal[] maxSpans, decimal[] maxPosNeg, Column[][] columns, string[][] objectNames) {
            for (int index = 0; index < this._descriptions.Length; ++index) {
                // The layout point is converted to clip-box pixels on every pass, so all charts
                // share the same pixel anchor.
                PointF clipBoxPixelFloat = this._drawManager.LDC.FromLayoutToClipBoxPixel_Float(layoutPoint);
                // Cancellation is checked before each chart is drawn. A cancel therefore stops
                // between charts, and the charts already drawn stay on the canvas.
                if (this._drawManager.Cancelled) {
                    return;
                }
                switch (this._descriptions[index].Type) {
                    case ChartType.TYP_LINECHART:
                    case ChartType.TYP_SMOOTHLINECHART:
                    // Line charts get maxSpans together with the chart's scale factor, and receive
                    // their PointF cache from the helper.
                    this.DrawLineChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxSpans[index], (PointF[]) this._chartHelpers[index].AdditionalCache, columns[index], this._pixelSizes[index], this._scaleFactors[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_BARCHART2D:
                    case ChartType.TYP_BARCHART3D:
                    case ChartType.TYP_STRUCTURBAR2D:
                    case ChartType.BarsCylinder:
                    case ChartType.BarsPyramid:
                    case ChartType.BarsCone:
                    case ChartType.BarsPyramidFrustum:
                    case ChartType.BarsConeFrustum:
                    // Bar charts are the only ones here that receive minima, maxima and maxSpans
                    // together, so both negative and positive extents are available for scaling.
                    this.DrawBarChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], (decimal[,]) this._chartHelpers[index].AdditionalCache, minima[index], maxima[index], maxSpans[index], columns[index], this._pixelSizes[index], this._scaleFactors[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_GENESTCHART:
                    case ChartType.TYP_LINSTACKCHART:
                    case ChartType.StackCylinder:
                    case ChartType.StackPyramid:
                    case ChartType.StackCone:
                    case ChartType.StackPyramidFrustum:
                    case ChartType.StackConeFrustum:
                        // Stack charts are scaled by the largest stacked sum and by maxPosNeg
                        // rather than by per-series maxima.
                        this.DrawStackChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxSums[index], maxPosNeg[index], columns[index], this._pixelSizes[index], this._scaleFactors[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_CIRCLECHART:
                    case ChartType.TYP_PIECHART:
                    case ChartType.TYP_BUBBLECHART:
                    case ChartType.HalfPie2D:
                    case ChartType.HalfPieStanding:
                    case ChartType.HalfPieLying:
                    case ChartType.Ring2D:
                    case ChartType.RingStanding:
                    case ChartType.RingLying:
                    case ChartType.HalfRing2D:
                    case ChartType.HalfRingStanding:
                    case ChartType.HalfRingLying:
                    // Pie, ring and bubble variants share one path, scaled by the largest sum and
                    // given the helper's float[] cache.
                    this.DrawPieChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], (float[]) this._chartHelpers[index].AdditionalCache, maxSums[index], columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_SEGMENTCHART:
                    case ChartType.TYP_VARIABLESEGMENTCHART:
                    case ChartType.TYP_DIVIDEDVARSEGMENTCHART:
                    case ChartType.HalfSegments2D:
                    case ChartType.HalfSegmentsStanding:
                    case ChartType.HalfSegmentsLying:
                    // The segment cache is a pair of float arrays, and elements 0 and 1 are passed
                    // as two separate buffers.
                    this.DrawSegmentChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxima[index], ((float[][]) this._chartHelpers[index].AdditionalCache)[0], ((float[][]) this._chartHelpers[index].AdditionalCache)[1], columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_STARCHART:
                    case ChartType.TYP_EQUALSTARCHART:
                    case ChartType.StarTies:
                    case ChartType.StarAreas:
                    this.DrawStarChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxima[index], (ChartDrawHelper.StarChartHelper) this._chartHelpers[index].AdditionalCache, columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_ITEMPICTOGRAM:
                    case ChartType.TYP_CUBEPICTOGRAM:
                    case ChartType.Count25D:
                    case ChartType.MultiCount:
                    case ChartType.MultiCount25D:
                    // length is the number of series whose maxima are summed into the cube count.
                    // It stays 1 unless the inner switch matches MultiCount, which takes it from
                    // GetLength.
                    int length = 1;
                        int maxCubes = 0;
                        switch (this._descriptions[index].Type) {
                            case ChartType.Count25D:
                            case ChartType.Count3D:
                            length = 1;
                                break;
                            case ChartType.MultiCount:
                            case ChartType.TYP_DIVSTRUCTCUBEPICTOGRAM:
                            length = ChartDrawHelper.GetLength(values[index], this._descriptions[index].SingleObjects);
                                break;
                        }
                        float unitsPerCube = this._descriptions[index].UnitsPerCube;
                        // A UnitsPerCube of 0 is treated as 1, which keeps the divisions below
                        // from dividing by zero.
                        if ((double) unitsPerCube == 0.0)
                            unitsPerCube = 1f;
                        // For single objects, the cube budget is the column count of the value
                        // matrix times the larger magnitude of the first series' extremes. For
                        // example, 5 columns, maximum 120, minimum -200 and 50 units per cube give
                        // round(5 × 200 / 50) = 20 cubes.
                        if (this._descriptions[index].SingleObjects) {
                        maxCubes = (int) Math.Round((double) (values[index].GetLength(1) * (float) Math.Max(maxima[index][0], -minima[index][0]) / unitsPerCube));
                        } else {
                        // Otherwise each series adds its own rounded cube count. For example,
                        // magnitudes 120 and 80 at 50 units per cube give round(2.4) + round(1.6)
                        // = 2 + 2 = 4.
                        for (int series = 0; series < length; ++series) {
                            maxCubes += (int) Math.Round((double) ((float) Math.Max(maxima[index][series], -minima[index][series]) / unitsPerCube));
                        }
                    }
                        this.DrawCountChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxCubes, columns[index], this._pixelSizes[index], objectNames[index]);
                        // break only leaves the switch, so the loop still goes on to the next
                        // chart, just as continue does in the other cases.
                        break;
                    case ChartType.TYP_AREACHART:
                    case ChartType.TYP_STOCKAREACHART:
                    case ChartType.TYP_STRUCTURAREACHART:
                    case ChartType.TYP_LINKSTRUCTAREACHART:
                    // Area charts are scaled by the largest sum and use a PointF[] cache from the
                    // helper.
                    this.DrawAreaChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxSums[index], (PointF[]) this._chartHelpers[index].AdditionalCache, columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_KLAIBERCHART:
                    case ChartType.TYP_KLAIBERCUBECHART:
                    this.DrawKlaiberChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxima[index], columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    case ChartType.TYP_OBJECTSCALEDCHART:
                    case ChartType.TYP_OBJECTSCALEDCUBECHART:
                    case ChartType.TYP_OBJECTSCALEDINSELCHART:
                    // Scaled-object charts receive only the first maximum, maxima[index][0], as a
                    // single scaling value.
                    this.DrawScaledObjectChart(ref this._descriptions[index], clipBoxPixelFloat, this._chartHelpers[index], values[index], maxima[index][0], columns[index], this._pixelSizes[index], objectNames[index]);
                        continue;
                    default:
                        // Chart types not listed above are skipped without drawing.
                        continue;
                }
            }
        }

        /// <summary>
        /// Uses the layer held by the map layer. The map layer is kept so that the project can
        /// later be found through the map's owner.
        /// </summary>
        public static void DrawPreview(Graphics g, MapLayer mapLayer, ChartDescription[] cds, int highlightedPart, SizeF pixelSize, PointF anchor, bool drawAlignmentLines, System.Drawing.Size bitmapSize) {
            ChartDrawHelper.DrawPreview(g, mapLayer, mapLayer.Layer as Layer, cds, highlightedPart, pixelSize, anchor, drawAlignmentLines, bitmapSize);
        }

        /// <summary>
        /// Passes no map layer, so the project is taken directly from the layer.
        /// </summary>
        public static void DrawPreview(Graphics g, Layer layer, ChartDescription[] cds, int highlightedPart, SizeF pixelSize, PointF anchor, bool drawAlignmentLines, System.Drawing.Size bitmapSize) {
            ChartDrawHelper.DrawPreview(g, null, layer, cds, highlightedPart, pixelSize, anchor, drawAlignmentLines, bitmapSize);
        }

        /// <summary>
        /// Each description's label font and UnitsPerCube may be rewritten before drawing, and
        /// those writes go to the entries of the cloned array. Array.Clone copies the array only
        /// one level deep.
        /// </summary>
        private static void DrawPreview(Graphics g, MapLayer mapLayer, Layer layer, ChartDescription[] cds, int highlightedPart, SizeF pixelSize, PointF anchor, bool drawAlignmentLines, System.Drawing.Size bitmapSize) {
            cds = (ChartDescription[]) cds.Clone();
            LayoutDisplayContext layoutContext = new LayoutDisplayContext();
            // A fixed 100×100 layout at scale 1 only gives the DrawManager a valid context. The
            // charts themselves are positioned in pixels at anchor.
            layoutContext.Init(new RECTANGLE(0, 0, 100, 100), new System.Drawing.Size(100, 100), 1f);
            using (DrawManager drawManager = new DrawManager(g, layoutContext, (CacheManager) null)) {
                drawManager.ClearCanvas(Color.White);
                // Clipping is limited to the target bitmap, so nothing is drawn outside
                // bitmapSize.
                drawManager.SetMainPixelClip(new RECTANGLE(0, 0, bitmapSize.Width, bitmapSize.Height));
                // The alignment guides are dotted silver lines that divide the bitmap into thirds,
                // plus a small 6×6 ellipse at its centre. For example, a width of 300 puts the
                // vertical lines at x = 100 and x = 200.
                if (drawAlignmentLines) {
                    PenDescription desc = PenDescription.CreateDefault();
                    desc.Parts[0].Foreground = Color.Silver;
                    desc.Parts[0].DashStyle = RegioDashStyle.Dot;
                    // Pen slot 0 is created and set up here, and every line and ellipse call below
                    // refers to it.
                    drawManager.InitPens(1);
                    drawManager.SetupPen(0, desc);
                    drawManager.DrawPixelLine(new PointF((float) bitmapSize.Width / 3f, 0.0f), new PointF((float) bitmapSize.Width / 3f, (float) bitmapSize.Height), 0);
                    drawManager.DrawPixelLine(new PointF((float) bitmapSize.Width / 3f * 2f, 0.0f), new PointF((float) bitmapSize.Width / 3f * 2f, (float) bitmapSize.Height), 0);
                    drawManager.DrawPixelLine(new PointF(0.0f, (float) bitmapSize.Height / 3f), new PointF((float) bitmapSize.Width, (float) bitmapSize.Height / 3f), 0);
                    drawManager.DrawPixelLine(new PointF(0.0f, (float) bitmapSize.Height / 3f * 2f), new PointF((float) bitmapSize.Width, (float) bitmapSize.Height / 3f * 2f), 0);
                    drawManager.DrawPixelEllipse(new PointF((float) bitmapSize.Width / 2f, (float) bitmapSize.Height / 2f), 6f, 6f, -1, 0);
                }
                // largestChartSize is the largest MaximumChartSize. Each chart is scaled against it, so the
                // biggest chart fills pixelSize and the others keep their relative size. For
                // example, sizes 40 and 20 give 100% and 50% of pixelSize.
                float largestChartSize = 0.0f;
                for (int index = 0; index < cds.Length; ++index)
                    largestChartSize = Math.Max(cds[index].MaximumChartSize, largestChartSize);
                SizeF[] chartSizes = new SizeF[cds.Length];
                decimal[][,] sampleValues = new decimal[cds.Length][,];
                decimal[][] sampleMinima = new decimal[cds.Length][];
                decimal[][] sampleMaxima = new decimal[cds.Length][];
                Column[][] chartColumns = new Column[cds.Length][];
                string[][] chartObjectNames = new string[cds.Length][];
                // Sample values never go above 1000, so 1000 serves as the span for line and bar
                // previews.
                decimal previewMaxSpan = new decimal(1000);
                for (int chartIndex = 0; chartIndex < cds.Length; ++chartIndex) {
                    // Only descriptions with at least one column get sample data. Charts without
                    // columns keep empty arrays and are skipped when drawing.
                    if (cds[chartIndex].ColumnIDs != null && cds[chartIndex].ColumnIDs.Length != 0) {
                        chartSizes[chartIndex] = new SizeF(pixelSize.Width * cds[chartIndex].MaximumChartSize / largestChartSize, pixelSize.Height * cds[chartIndex].MaximumChartSize / largestChartSize);
                        // The label font is scaled by the ratio of pixel height to chart size,
                        // then fixed to pixels. For example, height 80 and MaximumChartSize 40
                        // turn a size-8 font into 16.
                        float fontScale = pixelSize.Height / cds[chartIndex].MaximumChartSize;
                        ref var labelFont = ref cds[chartIndex].LabelFont;
                        labelFont.Size *= fontScale;
                        cds[chartIndex].LabelFont.Fixation = SizeFixationType.Pixel;
                        // Single-object previews use at most five objects, taken from the layer's
                        // real object count. Element 0 of the pair sizes the series dimension
                        // (minima and maxima), and element 1 sizes the object dimension (names).
                        PairOf<int> valueCount = ChartDrawHelper.GetValueCount(cds[chartIndex].Type, cds[chartIndex].ColumnIDs.Length, cds[chartIndex].SingleObjects ? Math.Min(5, layer.ObjectCount) : 1, cds[chartIndex].SingleObjects);
                        sampleValues[chartIndex] = new decimal[valueCount[0], valueCount[1]];
                        sampleMinima[chartIndex] = new decimal[valueCount[0]];
                        sampleMaxima[chartIndex] = new decimal[valueCount[0]];
                        for (int index2 = 0; index2 < sampleValues[chartIndex].GetLength(0); ++index2) {
                            for (int index3 = 0; index3 < sampleValues[chartIndex].GetLength(1); ++index3)
                                sampleValues[chartIndex][index2, index3] = new decimal(1000) * (decimal) Math.Abs(Math.Cos((double) index2 + 0.5 * (double) index3));
                            // The extremes are fixed at 0 and 1000 to enclose every sample value.
                            sampleMinima[chartIndex][index2] = new decimal(0);
                            sampleMaxima[chartIndex][index2] = new decimal(1000);
                        }
                        chartColumns[chartIndex] = new Column[cds[chartIndex].ColumnIDs.Length];
                        for (int index2 = 0; index2 < chartColumns[chartIndex].Length; ++index2)
                            chartColumns[chartIndex][index2] = (Column) layer.GetColumnByID(cds[chartIndex].ColumnIDs[index2]);
                        chartObjectNames[chartIndex] = new string[valueCount[1]];
                        Column columnById = layer.GetColumnByID(cds[chartIndex].ObjectNameColumnID) as Column;
                        for (int index2 = 0; index2 < valueCount[1]; ++index2)
                            chartObjectNames[chartIndex][index2] = columnById == null || index2 >= layer.ObjectCount ? (index2 + 1).ToString("n") : columnById.GetFormattedValue(layer.SortedIndexToUnsortedIndex_Impl(index2));
                    } else {
                        // Empty 0×0 arrays keep the per-chart arrays fully populated, so
                        // GetLength(1) below gives 0 for these charts.
                        sampleValues[chartIndex] = new decimal[0, 0];
                        sampleMinima[chartIndex] = new decimal[0];
                        sampleMaxima[chartIndex] = new decimal[0];
                    }
                }

                // When a map layer is given, the project comes from the owner of its map.
                // Otherwise it comes from the layer itself.
                Project project = mapLayer == null ? layer.Project as Project : (((ILayoutElement) mapLayer.Map).Owner.Project as Project);
                int[] cols = new int[cds.Length];
                for (int i = 0; i < cds.Length; i++)
                    cols[i] = sampleValues[i].GetLength(1);

                // The constructor builds _chartHelpers for the copied descriptions, and the draw
                // calls below use those helpers.
                var drawHelper = new ChartDrawHelper(drawManager, project, cds, chartSizes, cols);
                for (int index = 0; index < cds.Length; ++index) {
                    if (cds[index].ColumnIDs != null && cds[index].ColumnIDs.Length != 0) {
                        // With a non-negative highlightedPart, diffuse mode is turned on for every
                        // chart except the highlighted one. A negative value leaves the mode
                        // unchanged.
                        if (highlightedPart >= 0)
                            drawManager.SetDiffuseActive(highlightedPart != index);

                        switch (cds[index].Type) {
                            case ChartType.TYP_LINECHART:
                                case ChartType.TYP_SMOOTHLINECHART:
                                // Unlike DrawChart, the preview allocates its own cache. Here that
                                // is one point per column plus two more.
                                PointF[] additionalCache1 = new PointF[cds[index].ColumnIDs.Length + 2];
                                drawHelper.DrawLineChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], previewMaxSpan, additionalCache1, chartColumns[index], chartSizes[index], 1f, chartObjectNames[index]);
                                break;
                            case ChartType.TYP_BARCHART2D:
                                case ChartType.TYP_BARCHART3D:
                                case ChartType.TYP_STRUCTURBAR2D:
                                case ChartType.BarsCylinder:
                                case ChartType.BarsPyramid:
                                case ChartType.BarsCone:
                                case ChartType.BarsPyramidFrustum:
                                case ChartType.BarsConeFrustum:
                                // A zero-filled matrix the size of the sample data is passed where
                                // DrawChart passes the helper's decimal[,] cache.
                                decimal[,] maxSpans = new decimal[sampleValues[index].GetLength(0), sampleValues[index].GetLength(1)];
                                drawHelper.DrawBarChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], maxSpans, sampleMinima[index], sampleMaxima[index], previewMaxSpan, chartColumns[index], chartSizes[index], 1f, chartObjectNames[index]);
                                break;
                            case ChartType.TYP_GENESTCHART:
                                case ChartType.TYP_LINSTACKCHART:
                                case ChartType.StackCylinder:
                                case ChartType.StackPyramid:
                                case ChartType.StackCone:
                                case ChartType.StackPyramidFrustum:
                                case ChartType.StackConeFrustum:
                                // Each sample is at most 1000, so a stack of N series sums to no
                                // more than 1000·N. For example, 3 series give 3000, which is used
                                // as both the largest sum and the positive/negative span.
                                drawHelper.DrawStackChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], (decimal) (1000 * sampleValues[index].GetLength(0)), (decimal) (1000 * sampleValues[index].GetLength(0)), chartColumns[index], chartSizes[index], 1f, chartObjectNames[index]);
                                break;
                            case ChartType.TYP_CIRCLECHART:
                                case ChartType.TYP_PIECHART:
                                case ChartType.TYP_BUBBLECHART:
                                case ChartType.HalfPie2D:
                                case ChartType.HalfPieStanding:
                                case ChartType.HalfPieLying:
                                case ChartType.Ring2D:
                                case ChartType.RingStanding:
                                case ChartType.RingLying:
                                case ChartType.HalfRing2D:
                                case ChartType.HalfRingStanding:
                                case ChartType.HalfRingLying:
                                // The cache has one more slot than the count GetLength returns.
                                // The largest sum is set to 1000 times that count.
                                float[] additionalCache2 = new float[ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects) + 1];
                                drawHelper.DrawPieChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], additionalCache2, (decimal) (1000 * ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects)), chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_SEGMENTCHART:
                                case ChartType.TYP_VARIABLESEGMENTCHART:
                                case ChartType.TYP_DIVIDEDVARSEGMENTCHART:
                                case ChartType.HalfSegments2D:
                                case ChartType.HalfSegmentsStanding:
                                case ChartType.HalfSegmentsLying:
                                // Two buffers of the same length stand in for the two-element
                                // float[][] that DrawChart takes from the helper.
                                float[] additionalCache3 = new float[ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects)];
                                float[] additionalCache4 = new float[ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects)];
                                drawHelper.DrawSegmentChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], sampleMaxima[index], additionalCache3, additionalCache4, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_STARCHART:
                                case ChartType.TYP_EQUALSTARCHART:
                                case ChartType.StarTies:
                                case ChartType.StarAreas:
                                ChartDrawHelper.StarChartHelper starChartHelper = new ChartDrawHelper.StarChartHelper();
                            // The star helper is built here from three parts: a scaled-value cache
                            // with one slot per counted value, a four-point buffer, and a
                            // transformation matrix.
                            starChartHelper.ScaledValueCache = new float[ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects)];
                            starChartHelper.PointBuffer = new PointF[4];
                            var matrix = starChartHelper.Matrix = new System.Drawing.Drawing2D.Matrix();
                            // The matrix is disposed once the star chart is drawn, because the
                            // helper is not kept after the preview.
                            using (matrix) {
                                drawHelper.DrawStarChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], sampleMaxima[index], starChartHelper, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            }
                            case ChartType.TYP_ITEMPICTOGRAM:
                                case ChartType.TYP_CUBEPICTOGRAM:
                                case ChartType.Count25D:
                                // 50 units per cube with a budget of 20 cubes matches the 1000
                                // sample maximum (1000 / 50 = 20).
                                cds[index].UnitsPerCube = 50f;
                            drawHelper.DrawCountChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], 20, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.MultiCount:
                                case ChartType.TYP_DIVSTRUCTCUBEPICTOGRAM:
                                cds[index].UnitsPerCube = 50f;
                            // Multi-count previews get 20 cubes for each counted value, so three
                            // values allow 60.
                            drawHelper.DrawCountChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], 20 * ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects), chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_AREACHART:
                                case ChartType.TYP_LINKSTRUCTAREACHART:
                                PointF[] additionalCache5 = new PointF[5];
                                // Area previews use a five-point cache and the largest sum of 1000
                                // times the count GetLength returns.
                                drawHelper.DrawAreaChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], (decimal) (1000 * ChartDrawHelper.GetLength(sampleValues[index], cds[index].SingleObjects)), additionalCache5, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_STOCKAREACHART:
                                PointF[] additionalCache6 = new PointF[5];
                                // The stock area preview uses a fixed largest sum of 3000 instead
                                // of one derived from the sample size.
                                drawHelper.DrawAreaChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], new decimal(3000), additionalCache6, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_STRUCTURAREACHART:
                                PointF[] additionalCache7 = new PointF[5];
                                // The structure area preview uses a fixed largest sum of 4000.
                                drawHelper.DrawAreaChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], new decimal(4000), additionalCache7, chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_KLAIBERCHART:
                                case ChartType.TYP_KLAIBERCUBECHART:
                                // Klaiber charts are scaled by the per-series maxima, which are
                                // all 1000 in the preview.
                                drawHelper.DrawKlaiberChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], sampleMaxima[index], chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            case ChartType.TYP_OBJECTSCALEDCHART:
                                case ChartType.TYP_OBJECTSCALEDCUBECHART:
                                case ChartType.TYP_OBJECTSCALEDINSELCHART:
                                // Scaled-object previews take the first maximum, 1000, as their
                                // single scaling value, as DrawChart does with real data.
                                drawHelper.DrawScaledObjectChart(ref cds[index], anchor, drawHelper._chartHelpers[index], sampleValues[index], sampleMaxima[index][0], chartColumns[index], chartSizes[index], chartObjectNames[index]);
                                break;
                            // Preview types not matched above draw nothing, and the loop goes on.
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}
