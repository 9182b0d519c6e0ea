/*
 * Builds the legend sample that shows how symbol size relates to value for one partial chart,
 * returned as a single group element. The method first refreshes the cached extrema. It then takes
 * the chart's largest symbol size, converting it when the size is fixed in geo units. A switch on
 * the chart type then picks the maximum to print, any reduction of the size, and the outline shape
 * to draw. Each handled type adds three samples, each with a value label beside it. Each sample
 * comes from a ScaleLegendSizeNice call that starts from the size left by the previous call, so
 * the three calls in a branch must stay in this order. A chart type with no matching case yields
 * an empty group.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using Point = System.Drawing.Point;
using RectangleF = System.Drawing.RectangleF;
using PointF = System.Drawing.PointF;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// CreateLegendSizeIllustrationElement
        /// </summary>
        /// <param name="page">the page.</param>
        /// <param name="chartIndex">The index of the chart of which the size will be illustrated.</param>
        /// <param name="rect">the area available for the largest sample symbol.</param>
        /// <param name="font">the <see cref="FontDescription"/> to use.</param>
        /// <returns>A group holding the sample symbols and their value labels.</returns>
        internal GroupElement CreateLegendSizeIllustrationElement(Page page, int chartIndex, RectF rect, FontDescription font)
        {
            // Called before the switch because every branch indexes _maxima, _maxSum or _maxSpan
            // with chartIndex. Any new branch that reads those arrays must also come after this
            // call.
            CacheExtrema();
            // Shapes and labels are appended in drawing order and only turned into an array when
            // the group is built at the end. A type that matches no case therefore leaves this
            // list empty.
            List<ILayoutElement> elements = new List<ILayoutElement>();

            // The largest sample starts from the partial chart's MaximumChartSize. Most branches
            // reduce this value further, by the explosion share, by √2 or by half, before it is
            // fitted to the legend box.
            float maximumChartSize = _data.PartialCharts[chartIndex].MaximumChartSize;
            // With Geo size fixation the stored maximum goes through the owning map's GeoToLayout
            // conversion, so all later arithmetic uses the converted value. Every other fixation
            // uses the stored number unchanged.
            if (_data.PartialCharts[chartIndex].SizeFixation == SizeFixationType.Geo)
            {
                maximumChartSize = (float)_mapLayer.Map.GeoToLayout(_data.PartialCharts[chartIndex].MaximumChartSize);
            }

            // Each case decides four things: which cached maximum labels the largest sample, how
            // the size is reduced first, which outline shape is drawn, and the last argument
            // passed to ScaleLegendSizeNice (1, 2 or 3). All cases then follow the same pattern:
            // the largest sample first, then a target of two thirds (Prop and Bar cases use one
            // half), then half of the second size.
            switch (_data.PartialCharts[chartIndex].Type)
            {
                case ChartType.RectanglePillar:
                    {
                        // RectanglePillar labels its legend with the first entry of this chart's
                        // maxima, not with the sum that the pie and stacked branches read from
                        // _maxSum.
                        decimal max = _maxima[chartIndex][0];
                        // Removes the explosion share before scaling. For example, a size of 40
                        // with ExplosionFactor 0.25 becomes 40 / 1.25 = 32. A factor of 0 leaves
                        // the size unchanged.
                        maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);

                        // ScaleLegendSizeNice rewrites both max and maximumChartSize through ref.
                        // Its return value becomes the number of decimals in the label format.
                        // This first call fits against the full height of the box passed in, with
                        // 2 as its last argument.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                        // The y axis grows upward here, since every smaller shape below is built
                        // with its top at rect.Bottom plus a size. Lowering Top and raising Bottom
                        // by the same offset therefore shrinks the box evenly to the scaled size.
                        // For example, Bottom 0 and Top 30 with size 24 give offset 3, so Top
                        // becomes 27, Bottom 3 and the height 24. A size larger than the box gives
                        // a negative offset and enlarges it instead.
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;

                        // Largest sample: a square of side rect.AbsHeight anchored at rect.Left.
                        // After the adjustment above, that side equals the scaled size. All later
                        // x offsets in this branch reuse rect.AbsHeight as the width of this
                        // square.
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), -1));

                        // The standard "n" format with precision decimals uses the current
                        // culture's group and decimal separators. For example, 1234.56 with
                        // precision 1 prints "1,234.6" under an English culture.
                        string s = string.Format("{0:n" + precision + "}", max);
                        // The label box is measured at a point font.Size to the right of the
                        // square's right edge and level with its top, with no rotation and
                        // BottomRight alignment. The result is then converted to an element box
                        // for the same font.
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        // Each label gets the default brush for its text and an invisible pen, so
                        // no outline is drawn. Its alignment is switched to TopLeft after the box
                        // was measured with BottomRight. Every label below repeats these three
                        // settings.
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // The second target is two thirds of the size the first call just
                        // produced; with size 24 the target is 16. The call again replaces both
                        // max and maximumChartSize, and the label below prints the new max with
                        // the new precision.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                        // Smaller squares share the largest square's bottom edge and are centred
                        // on its vertical mid-line at rect.Left + rect.AbsHeight / 2. Because rect
                        // is not adjusted again, AbsHeight still describes the largest sample.
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        // Labels of the smaller samples keep the first label's x, so the values
                        // form one column. Each label is level with the top of its own square at
                        // rect.Bottom + maximumChartSize.
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // The third target is half of the second sample's size, not of the first.
                        // Sizes 24 and then about 16 give a target of about 8 before the nice
                        // adjustment, so the samples shrink roughly as 3 : 2 : 1.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                        // The third square uses the same centring as the second, so the three
                        // squares nest around one vertical line and stand on one baseline.
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.RectanglePie:
                    {
                        // RectanglePie labels with the summed maximum for this chart rather than a
                        // single series value. The geometry after this point matches the
                        // RectanglePillar layout step for step.
                        decimal max = _maxSum[chartIndex];
                        maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);

                        // As above, the first fit targets the full box height with 2 as the last
                        // argument. The returned precision and the rewritten max describe the
                        // largest square.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;

                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), -1));

                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Two thirds of the first scaled size again. Because max is also rewritten
                        // here, each label reflects the value that ScaleLegendSizeNice pairs with
                        // the new size.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Half of the second size. The square below is centred on the same
                        // mid-line as the others.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.CircleStackedPillar:
                case ChartType.CircleStackedColumn:
                case ChartType.CircleStackedPercentPillar:
                case ChartType.CircleStackedPercentColumn:
                case ChartType.CircleStackedExplosionPillar:
                case ChartType.CircleStackedExplosionColumn:
                    {
                        // All six circle stacked types share this branch. They label with the
                        // summed maximum and draw circles, each inscribed in the same square boxes
                        // the rectangle branches use, so a circle's diameter equals its sample
                        // size.
                        decimal max = _maxSum[chartIndex];
                        if (_data.PartialCharts[chartIndex].Type != ChartType.CirclePie)
                        {
                            maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);
                        }

                        // Sizes the largest circle against the full box height with 2 as the last
                        // argument, the same argument the rectangle and semicircle stacked
                        // branches use.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;

                        // The ellipse fills the adjusted square box, so its diameter is
                        // rect.AbsHeight. Its label is placed one font size beyond the circle's
                        // rightmost extent.
                        elements.Add(new EllipseElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), -1));

                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // The smaller circle has diameter equal to the new size, touches the same
                        // bottom point and is centred on the same vertical line. The three circles
                        // therefore nest like concentric-bottom rings.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                        // The third circle follows the same placement with half of the second
                        // size.
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.TrianglePillar:
                    {
                        // The triangle pillar labels with the first series maximum. It divides the
                        // size by √2 ≈ 1.414 instead of removing an explosion share; for example,
                        // 42.4 becomes 30.
                        decimal max = _maxima[chartIndex][0];
                        maximumChartSize /= (float)Math.Sqrt(2);

                        // It makes more sense to see a triangle "Kegel" standing on the basis then "Schneewittchenhütlein"?

                        rect.Top = rect.Bottom + rect.AbsHeight / 1.5f;
                        // The line above moves Top to Bottom + AbsHeight / 1.5, cutting the box to
                        // two thirds of its height (30 → 20). Once the size matches that reduced
                        // height, the cube drawn below rises 1.5 × size, which is back to the
                        // original 30. The fit passes 3 as its last argument.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 3);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;


                        // Front face of a cube in oblique projection: a square of side
                        // maximumChartSize standing on rect.Bottom at rect.Left.
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + maximumChartSize, rect.Bottom)), -1));

                        // Top face: a parallelogram from the square's top edge, shifted right and
                        // up by half a side. For example, L = 10, B = 5, s = 20 give corners
                        // (10,25), (20,35), (40,35), (30,25). The int casts truncate fractional
                        // layout coordinates.
                        elements.Add(new PolygonElement(_owner, page, null, -1, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point((int)rect.Left, (int)(rect.Bottom + maximumChartSize)),
                                new System.Drawing.Point((int)(rect.Left + .5f * maximumChartSize), (int)(rect.Bottom + 1.5f * maximumChartSize)),
                                new System.Drawing.Point((int)(rect.Left + 1.5f * maximumChartSize), (int)(rect.Bottom + 1.5f * maximumChartSize)),
                                new System.Drawing.Point((int)(rect.Left + maximumChartSize), (int)(rect.Bottom + maximumChartSize)) 
                            }));

                        // Right face: joins the square's right edge at L + s to a back edge at L +
                        // 1.5s running from B + 0.5s to B + 1.5s. With the same numbers the
                        // corners are (30,25), (40,35), (40,15), (30,5).
                        elements.Add(new PolygonElement(_owner, page, null, -1, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point((int)(rect.Left + maximumChartSize), (int)(rect.Bottom + maximumChartSize)),
                                new System.Drawing.Point((int)(rect.Left + 1.5f * maximumChartSize), (int)(rect.Bottom + 1.5f * maximumChartSize)),
                                new System.Drawing.Point((int)(rect.Left + 1.5f * maximumChartSize), (int)(rect.Bottom + .5f * maximumChartSize)), 
                                new System.Drawing.Point((int)(rect.Left + maximumChartSize), (int)rect.Bottom)
                            }));

                        // The label starts 1.5 × AbsHeight plus font.Size right of rect.Left,
                        // beyond the cube's back edge. Its y is the front face's top at Bottom +
                        // size, not the cube's highest point.
                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 1.5f * rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0, 
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // The two smaller samples in this branch are built with the same
                        // RectangleElement call as the square pillars. They are centred on
                        // rect.Left + AbsHeight / 2 and stand on rect.Bottom, so only the largest
                        // sample is drawn as a cube.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 3);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        // The smaller labels keep the cube label's x of 1.5 × AbsHeight, even
                        // though the rectangles below are narrower than the cube.
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 1.5f * rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 3);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 1.5f * rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.CirclePillar:
                    {
                        // Circle pillars label with the first series maximum and remove the
                        // explosion share. Like the triangle pillar, they pass 3 as the last
                        // argument to every fit.
                        decimal max = _maxima[chartIndex][0];
                        maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);

                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 3);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;

                        // Same inscribed circle as the circle stacked branch. The label again
                        // begins font.Size beyond the rightmost point of the circle.
                        elements.Add(new EllipseElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), -1));

                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Two thirds, then half of that. Each smaller circle shares the bottom
                        // point and centre line of the largest.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 3);
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 3);
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 2.0f + maximumChartSize / 2.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.TrianglePie:
                case ChartType.TriangleExplosionPie:
                    {
                        // Here the summed maximum is scaled without removing any explosion share,
                        // unlike the other pie and stacked branches.
                        decimal max = _maxSum[chartIndex];
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;
                        // One three-point array describes every triangle in this branch. Points 0
                        // and 1 form the base on rect.Bottom, and point 2 is the apex.
                        Point[] points = new Point[3];
                        // Taking SIN_PI_3 as sin(π/3), dividing the height by it gives the side of
                        // an equilateral triangle with that height: 26 / 0.866 ≈ 30.
                        float width = maximumChartSize / SIN_PI_3;
                        points[0].X = (int)Math.Round(rect.Left);
                        points[0].Y = points[1].Y = (int)Math.Round(rect.Bottom);
                        points[1].X = (int)Math.Round(rect.Left + width);
                        // The apex x is rounded to a whole value even though it is stored in a
                        // float. The smaller triangles are centred on this same mid value, so all
                        // apexes line up vertically.
                        float mid = (int)Math.Round(rect.Left + width / 2);
                        points[2].X = (int)Math.Round(mid); points[2].Y = (int)Math.Round(rect.Top);


                        elements.Add(new PolygonElement(_owner, page, null, -1, points));

                        string s = string.Format("{0:n" + precision + "}", max);
                        // The label's x, rect.Left + AbsHeight / SIN_PI_3 + font.Size, lies one
                        // font size past the largest triangle's right base corner.
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // A smaller triangle keeps its base y on rect.Bottom, recentres its base
                        // on mid with the new width, and moves the apex to Bottom + new size. With
                        // a new size of 20, the width is about 23.1 and the base runs from about
                        // mid − 11.5 to mid + 11.5.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                        width = maximumChartSize / SIN_PI_3;
                        points[0].X = (int)Math.Round(mid - width / 2);
                        points[1].X = (int)Math.Round(mid + width / 2);
                        points[2].Y = (int)Math.Round(rect.Bottom + maximumChartSize);
                        elements.Add(new PolygonElement(_owner, page, null, -1, points));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                        // The third triangle repeats the width and point updates for the halved
                        // size before its polygon is created.
                        width = maximumChartSize / SIN_PI_3;
                        points[0].X = (int)Math.Round(mid - width / 2);
                        points[1].X = (int)Math.Round(mid + width / 2);
                        points[2].Y = (int)Math.Round(rect.Bottom + maximumChartSize);

                        elements.Add(new PolygonElement(_owner, page, null, -1, points));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.SemicircleStackedPillar:
                case ChartType.SemicircleStackedColumn:
                case ChartType.SemicircleStackedPercentPillar:
                case ChartType.SemicircleStackedPercentColumn:
                case ChartType.SemicircleStackedExplosionPillar:
                case ChartType.SemicircleStackedExplosionColumn:
                    {
                        // One path is created and shared by all three samples through Reset. The
                        // finally block disposes it even if scaling or element creation throws
                        // partway through.
                        GraphicsPath path = new GraphicsPath();
                        try
                        {
                            decimal max = _maxSum[chartIndex];
                            maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);

                            // The summed maximum is fitted with the explosion share already
                            // removed and with 2 as the last argument, like the circle stacked
                            // branch.
                            int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                            float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                            rect.Top -= baselineOffset;
                            rect.Bottom += baselineOffset;



                            // AddArc with start 90° and sweep 180° traces the left half of the
                            // ellipse in a box at (Left, Bottom) of width and height AbsHeight.
                            // CloseFigure then adds the straight diameter at x = Left + AbsHeight
                            // / 2. PointsFromPath turns the closed figure into polygon points.
                            path.AddArc(rect.Left, rect.Bottom, rect.AbsHeight, rect.AbsHeight, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1, PointsFromPath(path, true)));
                            // Reset empties the path so the next arc starts from nothing. Without
                            // it, the previous semicircle's figure would still be in the path when
                            // the next points are taken.
                            path.Reset();

                            string s = string.Format("{0:n" + precision + "}", max);
                            TextElement te = new TextElement(_owner, page, null, -1,
                                TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight / 2.0f + font.Size, rect.Top), 0,
                                s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);

                            precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                            // The smaller arc's box has the new size as its side and is placed so
                            // its centre stays at Left + AbsHeight / 2, with its bottom on
                            // rect.Bottom. All semicircles therefore share one diameter line and
                            // one lowest point.
                            path.AddArc(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom, maximumChartSize, maximumChartSize, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1,

                            PointsFromPath(path, true)));
                            path.Reset();

                            s = string.Format("{0:n" + precision + "}", max);
                            te = new TextElement(_owner, page, null, -1,
                                TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight / 2.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                                s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);

                            precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                            // The third arc needs no Reset afterwards, because the path is
                            // disposed in the finally block once the label is added.
                            path.AddArc(rect.Left + rect.AbsHeight / 2.0f - maximumChartSize / 2.0f, rect.Bottom, maximumChartSize, maximumChartSize, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1,
                            PointsFromPath(path, true)));

                            s = string.Format("{0:n" + precision + "}", max);
                            te = new TextElement(_owner, page, null, -1, TextElement.TextBoxToElementBox(
                                new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight / 2.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                                s, ContentAlignment.BottomRight, font)), font)
                                , s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);
                        }
                        finally
                        {
                            if (path != null) { path.Dispose(); }
                        }
                    }
                    break;

                case ChartType.CircleStackedPart:
                case ChartType.CircleStackedPercentPart:
                case ChartType.CircleStackedExplosionPart:
                    {
                        decimal max = _maxSum[chartIndex];
                        //based on assumption that it's the same for both the first and the second half
                        maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);
                        // The size is halved after the explosion share is removed; for example, 48
                        // with factor 0.2 gives 40, then 20. The halved value becomes the ellipse
                        // height, and the widths below are twice that.
                        maximumChartSize /= 2;

                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;


                        // The largest ellipse spans from Left to Left + 2 × AbsHeight and is
                        // AbsHeight tall, twice as wide as it is high.
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + 2 * rect.AbsHeight, rect.Bottom)), -1));

                        string s = string.Format("{0:n" + precision + "}", max);
                        // The label is offset by the full ellipse width, 2 × AbsHeight, plus one
                        // font size.
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 2 * rect.AbsHeight + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                        // Smaller ellipses are 2s wide and s tall, centred at x = Left + AbsHeight
                        // and resting on rect.Bottom. They stay inside the largest ellipse's
                        // footprint.
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight - maximumChartSize, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight + maximumChartSize, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 2 * rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                        elements.Add(new EllipseElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left + rect.AbsHeight - maximumChartSize, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight + maximumChartSize, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1, TextElement.TextBoxToElementBox(
                            new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + 2 * rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font),
                            s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.SemicircleStackedPart:
                case ChartType.SemicircleStackedPercentPart:
                case ChartType.SemicircleStackedExplosionPart:
                    {
                        GraphicsPath path = new GraphicsPath();
                        try
                        {
                            decimal max = _maxSum[chartIndex];
                            //based on assumption that it's the same for both the first and the second half
                            maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);
                            // As in the circle part branch, the explosion share is removed and the
                            // size halved, so each half-ellipse below is as tall as this size and
                            // twice as wide.
                            maximumChartSize /= 2;

                            int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 2);
                            float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                            rect.Top -= baselineOffset;
                            rect.Bottom += baselineOffset;


                            // The left half of a 2H-wide, H-tall ellipse gives a half-ellipse H
                            // wide, with its closing diameter on x = Left + H. The label offset
                            // starts from that same x.
                            path.AddArc(rect.Left, rect.Bottom, 2 * rect.AbsHeight, rect.AbsHeight, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1, PointsFromPath(path, true)));
                            path.Reset();

                            string s = string.Format("{0:n" + precision + "}", max);
                            TextElement te = new TextElement(_owner, page, null, -1,
                                TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Top), 0,
                                s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);

                            precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize * 2 / 3.0f, 2);
                            // Smaller arcs use a 2s by s box whose left edge is Left + H − s. This
                            // keeps the diameter on x = Left + H and the bottom on rect.Bottom.
                            path.AddArc(rect.Left + rect.AbsHeight - maximumChartSize, rect.Bottom, 2 * maximumChartSize, maximumChartSize, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1, PointsFromPath(path, true)));
                            path.Reset();

                            s = string.Format("{0:n" + precision + "}", max);
                            te = new TextElement(_owner, page, null, -1,
                                TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                                s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);

                            precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 2);
                            // The third half-ellipse uses the halved size with the same anchoring.
                            // Its points are taken before the path is disposed.
                            path.AddArc(rect.Left + rect.AbsHeight - maximumChartSize, rect.Bottom, 2 * maximumChartSize, maximumChartSize, 90, 180);
                            path.CloseFigure();
                            elements.Add(new PolygonElement(_owner, page, null, -1,
                                PointsFromPath(path, true)));

                            s = string.Format("{0:n" + precision + "}", max);
                            te = new TextElement(_owner, page, null, -1,
                                TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                                new PointF(rect.Left + rect.AbsHeight + font.Size, rect.Bottom + maximumChartSize), 0,
                                s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                            te.Brush = BrushDescription.CreateDefault();
                            te.Alignment = ContentAlignment.TopLeft;
                            te.Pen = PenDescription.CreateInvisible();
                            elements.Add(te);
                        }
                        finally
                        {
                            if (path != null) { path.Dispose(); }
                        }
                    }
                    break;

                case ChartType.RectanglePropPillar:
                case ChartType.RectanglePropColumn:
                case ChartType.CirclePropPillar:
                case ChartType.CirclePropColumn:
                case ChartType.TrianglePropPillar:
                case ChartType.TrianglePropColumn:
                case ChartType.SemicirclePropPillar:
                case ChartType.SemicirclePropColumn:
                    {
                        // Proportional types label with _maxSpan and use the size as given, with
                        // no explosion or other reduction. Every fit in this branch passes 1 as
                        // its last argument.
                        decimal max = _maxSpan[chartIndex];
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 1);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;


                        // The largest sample is a bar a quarter of the box height wide, spanning
                        // the whole adjusted box; H = 40 gives a width of 10.
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // The second and third targets are each half of the previous size: 40,
                        // then 20, then 10 before the nice adjustment.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        // All bars keep the largest bar's left edge and its width of AbsHeight /
                        // 4. They differ only in height, rising from rect.Bottom to Bottom + size.
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1, TextElement.TextBoxToElementBox(
                            new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font),
                            s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.RectangleStackedPropPillar:
                case ChartType.CircleStackedPropPillar:
                case ChartType.CircleStackedPropColumn:
                case ChartType.TriangleStackedPropPillar:
                case ChartType.TriangleStackedPropColumn:
                case ChartType.SemicircleStackedPropPillar:
                case ChartType.SemicircleStackedPropColumn:
                    {
                        // Stacked proportional types label with the summed maximum and remove the
                        // explosion share. Apart from that, they draw the same quarter-width bars
                        // as the proportional branch.
                        decimal max = _maxSum[chartIndex];
                        //based on assumption that it's the same for both the first and the second half
                        maximumChartSize /= (1 + _data.PartialCharts[chartIndex].ExplosionFactor);

                        // The first fit uses the full box height with 1 as the last argument. The
                        // bar below spans the whole adjusted box.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 1);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;


                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Half of the first size, then half again. The bars stand on rect.Bottom
                        // with equal widths.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1, TextElement.TextBoxToElementBox(
                            new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font),
                            s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;

                case ChartType.BarPillar:
                case ChartType.BarColumn:
                case ChartType.BarStackedPillar:
                case ChartType.BarStackedColumn:
                    {
                        // The loop takes the largest of this chart's series maxima, starting from
                        // 0. An empty array or all-negative maxima therefore give 0.
                        decimal max = new decimal(0);
                        for (int i = 0; i < _maxima[chartIndex].Length; i++)
                        {
                            max = Math.Max(max, _maxima[chartIndex][i]);
                        }

                        // Halves the size for every bar type before any column adjustment.
                        maximumChartSize /= 2;

                        if (_data.PartialCharts[chartIndex].Type == ChartType.BarColumn)
                        {
                            // Only BarColumn is adjusted here. With n =
                            // _columns[chartIndex].Length, the gap is min(0.1, 1/n) × 2 × size,
                            // and the size then loses half the gap × tan(π/2 − π/n). For n = 4:
                            // the gap is 0.2s and tan(π/4) = 1, so the size becomes 0.9s. For n =
                            // 6: tan(π/3) ≈ 1.732, so the size becomes ≈ 0.827s.
                            float gap = Math.Min(0.1f, 1f / _columns[chartIndex].Length) * 2 * maximumChartSize;
                            maximumChartSize -= 0.5f * gap * (float)Math.Tan((Math.PI / 2.0) - (Math.PI / _columns[chartIndex].Length));// delta = c * tan(delta - pi/2)
                        }

                        // The bar sizes are fitted with 1 as the last argument, like the
                        // proportional branches, and drawn as bars a quarter of the box height
                        // wide.
                        int precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, rect.AbsHeight, 1);
                        float baselineOffset = (rect.AbsHeight - maximumChartSize) / 2.0f;
                        rect.Top -= baselineOffset;
                        rect.Bottom += baselineOffset;


                        elements.Add(new RectangleElement(_owner, page, null, -1, new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        string s = string.Format("{0:n" + precision + "}", max);
                        TextElement te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Top), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Half of the first size. The bar shares the left edge, width and baseline
                        // of the largest bar.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);

                        // Half of the second size, drawn and labelled the same way.
                        precision = ScaleLegendSizeNice(ref max, ref maximumChartSize, maximumChartSize / 2.0f, 1);
                        elements.Add(new RectangleElement(_owner, page, null, -1,
                            new RECTANGLE(new RectF(rect.Left, rect.Bottom + maximumChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom)), -1));
                        s = string.Format("{0:n" + precision + "}", max);
                        te = new TextElement(_owner, page, null, -1,
                            TextElement.TextBoxToElementBox(new RECTANGLE(DrawManager.GetLayoutTextBoundingRect(
                            new PointF(rect.Left + rect.AbsHeight / 4.0f + font.Size, rect.Bottom + maximumChartSize), 0,
                            s, ContentAlignment.BottomRight, font)), font), s, font, -1, -1);
                        te.Brush = BrushDescription.CreateDefault();
                        te.Alignment = ContentAlignment.TopLeft;
                        te.Pen = PenDescription.CreateInvisible();
                        elements.Add(te);
                    }
                    break;
            }

            // Wraps the collected shapes and labels into one group on the given page, keeping the
            // order in which they were added. With no matching case, the group's array is empty.
            return new GroupElement(_owner, page, null, -1, elements.ToArray(), -1);
        }
    }
}
