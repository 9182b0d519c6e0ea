/*
 * Draws one chart bar in the shape named by the chart description's type, picking the matching
 * DrawManager primitive. The two methods mirror each other: the vertical one lays the value height
 * along Y and centres the bar on the base point's X, and the horizontal one lays it along X and
 * centres it on Y. Both take a maximum height that only the truncated (frustum) shapes use, and a
 * flag that chooses the frustum over the full pyramid or cone. Chart types without a case draw
 * nothing.
 */
using System;
using System.Drawing;             // for PointF, ...

using SymeLor.GeoMarketing.Interfaces;      // for ChartDescription, ChartType
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend; // for DrawManager

namespace SymeLor.GeoMarketing.Backend
{
    internal partial class ChartDrawHelper
    {
        /// <summary>
        /// The bar is centred on baseCenter.X, so its left edge is X minus half the width. For
        /// example, base (100,200) with width 20 gives a flat rectangle starting at (90,200).
        /// </summary>
        private void DrawVerticalBar(DrawManager dm, ref ChartDescription cd, PointF baseCenter, float barWidth, float height, float maxHeight, int brushIndex, bool cutIt)
        {
            switch(cd.Type)
            {
                case ChartType.Bars2D:
                case ChartType.Stack2D:
                    // Only the flat rectangle gets a negated height; the 3D primitives below get
                    // the height as a positive value.
                    dm.DrawPixelRectangle(new PointF(baseCenter.X - 0.5F * barWidth, baseCenter.Y), barWidth, -height, brushIndex);
                    break;
                case ChartType.BoxElement:
                case ChartType.BoxElement3d:
                    // The box anchor is moved 0.75 width left and 0.25 width down, and the depth
                    // equals barWidth. For example, base (100,200) with width 20 gives an anchor
                    // of (85,205). Cylinders and cones move only 0.5 width left.
                    dm.DrawPixelBox(new PointF(baseCenter.X - 0.75F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, height, barWidth, brushIndex);
                    break;
                case ChartType.BarsCylinder:
                case ChartType.StackCylinder:
                    dm.DrawPixelStandingCylinder(new PointF(baseCenter.X - 0.5F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, height, barWidth, brushIndex);
                    break;
                case ChartType.BarsPyramid:
                case ChartType.TruncPyramid:
                case ChartType.StackPyramid:
                case ChartType.TruncPyramid3d:
                    // When cutIt is set, the frustum primitive gets both maxHeight and height; the
                    // full pyramid ignores maxHeight.
                    if (cutIt)
                    {
                        dm.DrawPixelStandingPyramidFrustum(new PointF(baseCenter.X - 0.75F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, maxHeight, height, barWidth, brushIndex);
                    }
                    else
                    {
                        dm.DrawPixelStandingPyramid(new PointF(baseCenter.X - 0.75F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, height, barWidth, brushIndex);
                    }
                    break;
                case ChartType.BarsCone:
                case ChartType.TruncCone:
                case ChartType.StackCone:
                case ChartType.TruncCone3d:
                    if (cutIt)
                    {
                        dm.DrawPixelStandingConeFrustum(new PointF(baseCenter.X - 0.5F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, maxHeight, height, barWidth, brushIndex);
                    }
                    else
                    {
                        dm.DrawPixelStandingCone(new PointF(baseCenter.X - 0.5F * barWidth, baseCenter.Y + 0.25F * barWidth), barWidth, height, barWidth, brushIndex);
                    }
                    break;
                case ChartType.RectangleSymbol:
                    // The symbol rectangle also takes the description's face direction, cast to
                    // int.
                    dm.DrawPixelSymbolRectangle(new PointF(baseCenter.X - 0.5F * barWidth, baseCenter.Y), (int)cd.FaceDirection, barWidth, -height, brushIndex);
                    break;
                // Types without a case, and types whose shape is not vertical, return without
                // drawing and without an error.
                default:
                    break;
            }
        } // DrawVerticalBar()
        /// <summary>
        /// Mirrors DrawVerticalBar: the value height becomes the X extent and the bar is centred on
        /// baseCenter.Y, with base (100,200) and width 20 giving a flat rectangle from (100,190).
        /// </summary>
        private void DrawHorizontalBar(DrawManager dm, ref ChartDescription cd, PointF baseCenter, float barWidth, float height, float maxHeight, int brushIndex, bool cutIt)
        {
            switch (cd.Type)
            {
                case ChartType.Bars2D:
                case ChartType.Stack2D:
                    // The height is passed as a positive width here, unlike the negated height in
                    // the vertical rectangle.
                    dm.DrawPixelRectangle(new PointF(baseCenter.X, baseCenter.Y - 0.5F * barWidth), height, barWidth, brushIndex);
                    break;
                case ChartType.BoxElement:
                case ChartType.BoxElement3d:
                    // The anchor moves 0.25 width left and 0.75 width down, which swaps the
                    // vertical box offsets.
                    dm.DrawPixelBox(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.75F * barWidth), height, barWidth, barWidth, brushIndex);
                    break;
                case ChartType.BarsCylinder:
                case ChartType.StackCylinder:
                    dm.DrawPixelLyingCylinder(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.5F * barWidth), height, barWidth, barWidth, brushIndex);
                    break;
                case ChartType.BarsPyramid:
                case ChartType.TruncPyramid:
                case ChartType.StackPyramid:
                case ChartType.TruncPyramid3d:
                    if (cutIt)
                    {
                        // The lying frustums take maxHeight and height first and the width and
                        // depth after them, whereas the standing frustums take the width first.
                        dm.DrawPixelLyingPyramidFrustum(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.75F * barWidth), maxHeight, height, barWidth, barWidth, brushIndex);
                    }
                    else
                    {
                        dm.DrawPixelLyingPyramid(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.75F * barWidth), height, barWidth, barWidth, brushIndex);
                    }
                    break;
                case ChartType.BarsCone:
                case ChartType.TruncCone:
                case ChartType.StackCone:
                case ChartType.TruncCone3d:
                    if (cutIt)
                    {
                        dm.DrawPixelLyingConeFrustum(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.5F * barWidth), maxHeight, height, barWidth, barWidth, brushIndex);
                    }
                    else
                    {
                        dm.DrawPixelLyingCone(new PointF(baseCenter.X - 0.25F * barWidth, baseCenter.Y + 0.5F * barWidth), height, barWidth, barWidth, brushIndex);
                    }
                    break;
                case ChartType.RectangleSymbol:
                    // Width and height are swapped relative to the vertical symbol, but the face
                    // direction is passed unchanged.
                    dm.DrawPixelSymbolRectangle(new PointF(baseCenter.X, baseCenter.Y - 0.5F * barWidth), (int)cd.FaceDirection, height, barWidth, brushIndex);
                    break;
                default:
                    break;
            }
        } // DrawHorizontalBar()
    } // class ChartDrawHelper
} // namespace SymeLor.GeoMarketing.Backend
