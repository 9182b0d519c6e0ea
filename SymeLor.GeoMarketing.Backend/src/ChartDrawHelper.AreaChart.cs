/*
 * Renders pie, ring and donut segments and area-style charts by computing pixel geometry and
 * passing it to DrawManager primitives. DrawSegment normalizes a segment's angles, shifts exploded
 * segments outward along the segment's bisector and picks a standing, lying or ring primitive from
 * the chart type. DrawSegment_SW and DrawSegment_NE draw the two parts of a wrapping 3D standing
 * segment. DrawAreaChart reads one row or column of values through GetLength and GetValue, sizes a
 * triangle, square or set of nested ellipses so that area follows the value total, and fills one
 * region per value with brush BrushOffset plus the value's index. It then hands the bounding rect
 * to DrawChartLabel, and it reuses the caller's pointBuffer as scratch space for every polygon.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
  internal partial class ChartDrawHelper
  {
    #region Segment drawing
    /// <summary>
    /// Draws one pie, ring or donut segment through the given DrawManager, with the sweep taken
    /// from startAngle to endAngle; for a counterclockwise segment the two angles are swapped
    /// first, so the arc always runs from the smaller logical start. Chart types that no case below
    /// names draw nothing.
    /// </summary>
    private void DrawSegment(
      DrawManager dm, ref ChartDescription cd, PointF anchor,
      decimal value,
      float startAngle, float endAngle,
      int brushIndex, SizeF pixelSize, float scaleFactor, float explosionOffset, float depth, bool clockwise)
    {
      // A zero value has no arc, so nothing is drawn and no anchor math runs.
      if (value == 0m)
        return;

      // Swapping turns a counterclockwise request into the same arc described clockwise, so the
      // code below only handles one direction.
      if (!clockwise)
      {
        float help = startAngle;
        startAngle = endAngle;
        endAngle = help;
      }
      // Only one turn is removed, so inputs are expected below 720; for example 370 becomes 10,
      // while 730 would stay at 370.
      if (startAngle >= 360)
        startAngle -= 360;
      if (endAngle >= 360)
        endAngle -= 360;

      PointF newAnchor = anchor;
      if (explosionOffset > 0)
      {
        // The bisector angle sets the explosion direction; when the arc wraps past 0 a full turn
        // is added before halving, e.g. 350 to 30 gives (350+30+360)/2 = 370, folded to 10.
        float averageAngle = 0.0f;
        if (startAngle <= endAngle)
          averageAngle = 0.5f * (startAngle + endAngle);
        else
        {
          averageAngle = 0.5f * (startAngle + endAngle + 360);
          if (averageAngle > 360)
            averageAngle -= 360;
        }

        switch (cd.Type)
        {
          // Flat 3D types are drawn as a squashed ellipse, so the vertical explosion is halved to
          // follow that tilt.
          case ChartType.PieChart3DFlat:
          case ChartType.RingChart3DFlat:
          case ChartType.DonutChart3DFlat:
          case ChartType.DonutDisplacedChart3DFlat:
          case ChartType.PieDisplacedChart3DFlat:
          case ChartType.RingDisplacedChart3DFlat:
            newAnchor.X += (float)(Math.Cos(averageAngle * Math.PI / 180) * explosionOffset);
            newAnchor.Y += (float)(0.5f * Math.Sin(averageAngle * Math.PI / 180) * explosionOffset);
            break;
          default:
            newAnchor.X += (float)(Math.Cos(averageAngle * Math.PI / 180) * explosionOffset);
            newAnchor.Y += (float)(Math.Sin(averageAngle * Math.PI / 180) * explosionOffset);
            break;
        }
      }

      // The arc crosses 0/360 here, so 360 is added to the sweep: 300 to 30 gives 30-300+360 = 90.
      // Because zero values returned earlier, equal angles always land here and draw a full 360
      // circle.
      if (endAngle < startAngle || (endAngle == startAngle && value != 0m))
      {
        switch (cd.Type)
        {
          case ChartType.Pie2D:
          case ChartType.RingChart:
          case ChartType.PieDisplacedChart:
          case ChartType.RingDisplacedChart:
            dm.DrawPixelStandingSegment(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, 0, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
          case ChartType.PieChart3D:
          case ChartType.RingChart3D:
          case ChartType.PieDisplacedChart3D:
          case ChartType.RingDisplacedChart3D:
            // Standing 3D shapes move the anchor a quarter of the depth left and down so the
            // extruded body stays centred on the requested point.
            newAnchor.X -= 0.25f * depth;
            newAnchor.Y += 0.25f * depth;
            dm.DrawPixelStandingSegment(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
          case ChartType.PieChart3DFlat:
          case ChartType.RingChart3DFlat:
          case ChartType.PieDisplacedChart3DFlat:
          case ChartType.RingDisplacedChart3DFlat:
            // Lying segments move down by half the depth, and the lying primitive takes the depth
            // before the height, unlike the standing one.
            newAnchor.Y += 0.5f * depth;
            dm.DrawPixelLyingSegment(newAnchor, pixelSize.Width * scaleFactor, depth, pixelSize.Height * scaleFactor, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
          case ChartType.DonutChart:
          case ChartType.DonutDisplacedChart:
            // Donut radii come from the width only, outer 0.5 and inner 0.35 of the scaled width,
            // so pixelSize.Height has no effect on donuts.
            dm.DrawPixelStandingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, 0, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
          case ChartType.DonutChart3D:
          case ChartType.DonutDisplacedChart3D:
            newAnchor.X -= 0.25f * depth;
            newAnchor.Y += 0.25f * depth;
            dm.DrawPixelStandingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
          case ChartType.DonutChart3DFlat:
          case ChartType.DonutDisplacedChart3DFlat:
            newAnchor.Y += 0.5f * depth;
            dm.DrawPixelLyingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
            break;
        }
      }
      else
      {
        // The arc does not wrap, so the sweep is simply endAngle minus startAngle, e.g. 30 to 120
        // gives 90.
        switch (cd.Type)
        {
          case ChartType.Pie2D:
          case ChartType.RingChart:
          case ChartType.PieDisplacedChart:
          case ChartType.RingDisplacedChart:
            dm.DrawPixelStandingSegment(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, 0, startAngle, endAngle - startAngle, brushIndex);
            break;
          case ChartType.PieChart3D:
          case ChartType.RingChart3D:
          case ChartType.PieDisplacedChart3D:
          case ChartType.RingDisplacedChart3D:
            newAnchor.X -= 0.25f * depth;
            newAnchor.Y += 0.25f * depth;
            dm.DrawPixelStandingSegment(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, depth, startAngle, endAngle - startAngle, brushIndex);
            break;
          case ChartType.PieChart3DFlat:
          case ChartType.RingChart3DFlat:
          case ChartType.PieDisplacedChart3DFlat:
          case ChartType.RingDisplacedChart3DFlat:
            newAnchor.Y += 0.5f * depth;
            dm.DrawPixelLyingSegment(newAnchor, pixelSize.Width * scaleFactor, depth, pixelSize.Height * scaleFactor, startAngle, endAngle - startAngle, brushIndex);
            break;
          case ChartType.DonutChart:
          case ChartType.DonutDisplacedChart:
            dm.DrawPixelStandingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, 0, startAngle, endAngle - startAngle, brushIndex);
            break;
          case ChartType.DonutChart3D:
          case ChartType.DonutDisplacedChart3D:
            newAnchor.X -= 0.25f * depth;
            newAnchor.Y += 0.25f * depth;
            dm.DrawPixelStandingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle, brushIndex);
            break;
          case ChartType.DonutChart3DFlat:
          case ChartType.DonutDisplacedChart3DFlat:
            newAnchor.Y += 0.5f * depth;
            dm.DrawPixelLyingRingSegment(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle, brushIndex);
            break;
        }
      }
    }

    /// <summary>
    /// Draws the south-west part of a 3D segment that wraps past 0/360. The sweep always gets 360
    /// added, so the caller must pass endAngle below startAngle. Only PieStanding takes the solid
    /// branch; every other type is drawn as a ring.
    /// </summary>
    private void DrawSegment_SW(
    DrawManager dm, ref ChartDescription cd, PointF anchor,
    float startAngle, float endAngle,
    int brushIndex, SizeF pixelSize, float scaleFactor, float explosionOffset, float depth)
    {
      // Explosion is applied as in DrawSegment, but without the halved vertical offset used for
      // flat types.
      PointF newAnchor = anchor;
      if (explosionOffset > 0)
      {
        float averageAngle = 0.0f;
        if (startAngle <= endAngle)
          averageAngle = 0.5f * (startAngle + endAngle);
        else
        {
          averageAngle = 0.5f * (startAngle + endAngle + 360);
          if (averageAngle > 360)
            averageAngle -= 360;
        }

        newAnchor.X += (float)(Math.Cos(averageAngle * Math.PI / 180) * explosionOffset);
        newAnchor.Y += (float)(Math.Sin(averageAngle * Math.PI / 180) * explosionOffset);
      }

      // The quarter-depth shift is always applied, matching the standing 3D cases of DrawSegment.
      newAnchor.X -= 0.25f * depth;
      newAnchor.Y += 0.25f * depth;

      // The solid primitive is used only for PieChart3D; every other chart type gets the ring
      // primitive with radii 0.5 and 0.35 of the scaled width.
      if (cd.Type == ChartType.PieChart3D)
        dm.DrawPixelStandingSegment_SW(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
      else
        dm.DrawPixelStandingRingSegment_SW(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
    }

    /// <summary>
    /// Draws the north-east part of a 3D standing segment that wraps past 0/360, with the same
    /// anchor math as DrawSegment_SW. The sweep always gets 360 added, so endAngle must be below
    /// startAngle, and only PieChart3D uses the solid primitive.
    /// </summary>
    private void DrawSegment_NE(
    DrawManager dm, ref ChartDescription cd, PointF anchor,
    float startAngle, float endAngle,
    int brushIndex, SizeF pixelSize, float scaleFactor, float explosionOffset, float depth)
    {
      PointF newAnchor = anchor;
      if (explosionOffset > 0)
      {
        float averageAngle = 0.0f;
        if (startAngle <= endAngle)
          averageAngle = 0.5f * (startAngle + endAngle);
        else
        {
          averageAngle = 0.5f * (startAngle + endAngle + 360);
          if (averageAngle > 360)
            averageAngle -= 360;
        }

        newAnchor.X += (float)(Math.Cos(averageAngle * Math.PI / 180) * explosionOffset);
        newAnchor.Y += (float)(Math.Sin(averageAngle * Math.PI / 180) * explosionOffset);
      }

      newAnchor.X -= 0.25f * depth;
      newAnchor.Y += 0.25f * depth;

      if (cd.Type == ChartType.PieChart3D)
        dm.DrawPixelStandingSegment_NE(newAnchor, pixelSize.Width * scaleFactor, pixelSize.Height * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
      else
        dm.DrawPixelStandingRingSegment_NE(newAnchor, 0.5f * pixelSize.Width * scaleFactor, 0.35f * pixelSize.Width * scaleFactor, depth, startAngle, endAngle - startAngle + 360, brushIndex);
    }
    #endregion

    #region Area drawing
    /// <summary>
    /// An empty array returns 0 without reading a dimension; otherwise singleObjects reads the
    /// column count of row 0 and the other mode reads the row count of column 0.
    /// </summary>
    private static int GetLength(decimal[,] values, bool singleObjects)
    {
      if (values.Length == 0)
        return 0;
      return singleObjects ? values.GetLength(1) : values.GetLength(0);
    }

    /// <summary>
    /// singleObjects reads along row 0 and the other mode reads down column 0; an index past the
    /// chosen dimension throws IndexOutOfRangeException.
    /// </summary>
    private static decimal GetValue(decimal[,] values, int index, bool singleObjects)
    {
      return singleObjects ? values[0, index] : values[index, 0];
    }

    /// <summary>
    /// Draws an area chart whose area grows with the value total, split into shares per value, then
    /// places the label against the bounding rect. InRow compare divides by the sum of absolute
    /// values, absolute compare by maxSum; a zero divisor draws nothing.
    /// </summary>
    private void DrawAreaChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper, decimal[,] values, decimal maxSum, PointF[] pointBuffer, Column[] columns, SizeF pixelSize, string[] objectNames)
    {
      // The unsafe block is needed because polygons are passed to the DrawManager as pinned PointF
      // pointers.
      unsafe
      {
        decimal div = 0;
        if (values.Length == 0)
          return;

        // The 3- and 4-value cube types only ever draw that many shares, so the divisor and the
        // label dimensions are limited to the same count.
        int length = GetLength(values, description.SingleObjects);
        if (description.Type == ChartType.CubeDiagramArea3)
          length = Math.Min(length, 3);
        else if (description.Type == ChartType.CubeDiagramArea4)
          length = Math.Min(length, 4);
        // InRow scales each chart against its own absolute total, so every chart of this kind gets
        // the full pixelSize; other compare types scale against the shared maxSum so charts can be
        // compared with each other.
        if (description.CompareType == ChartCompareType.InRow)
        {
          for (int i = 0; i < length; i++)
            div += Math.Abs(GetValue(values, i, description.SingleObjects));
        }
        else
          div = maxSum;
        // A zero divisor returns before any drawing and before the label is drawn.
        if (div == 0)
          return;

        RectangleF rect = new RectangleF();
        switch (description.Type)
        {
          // A triangle whose sides scale by sqrt(total)/sqrt(div) has an area proportional to
          // total/div; e.g. total 25 and div 100 give a factor of 0.5, so the triangle is a
          // quarter of the full size.
          case ChartType.CubeDiagramAreaSquareRoot:
            {
              decimal total = 0;
              div = (decimal)Math.Sqrt((double)div);
              for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                total += Math.Abs(GetValue(values, i, description.SingleObjects));
              total = (decimal)Math.Sqrt((double)total);
              // The size is passed to AlignAnchor and its result is treated as the shape's centre;
              // the two following lines move the anchor to the bottom-left corner, from which the
              // triangle and rect grow upward.
              anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * (float)(total / div), pixelSize.Height * (float)(total / div) * SIN_PI_3));
              anchor.X -= 0.5f * pixelSize.Width * (float)(total / div);
              anchor.Y += 0.5f * pixelSize.Height * (float)(total / div) * SIN_PI_3;
              rect = new RectangleF(anchor.X,
                                      anchor.Y - pixelSize.Height * (float)(total / div) * SIN_PI_3,
                                      pixelSize.Width * (float)(total / div),
                                      pixelSize.Height * (float)(total / div) * SIN_PI_3);

              total = 0;
              // Each nonzero value adds the band between the triangle of the previous running
              // total and that of the new one; zero values are skipped while the brush still uses
              // index i, so colours stay tied to value positions.
              for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
              {
                if (GetValue(values, i, description.SingleObjects) == 0)
                  continue;
                float textNextColumnTotal = (float)Math.Sqrt((double)total);
                total += Math.Abs(GetValue(values, i, description.SingleObjects));
                float nextColumnTotal = (float)Math.Sqrt((double)total);
                // Both triangles share the bottom-left corner and their apexes lie on the same
                // left edge, so this quad of old apex, new apex, new right corner and old right
                // corner is their exact difference; the first band starts at zero size and becomes
                // a plain triangle.
                pointBuffer[0].X = anchor.X + textNextColumnTotal / 2f * pixelSize.Width / (float)div;
                pointBuffer[0].Y = anchor.Y - textNextColumnTotal * SIN_PI_3 * pixelSize.Height / (float)div;
                pointBuffer[1].X = anchor.X + nextColumnTotal / 2f * pixelSize.Width / (float)div;
                pointBuffer[1].Y = anchor.Y - nextColumnTotal * SIN_PI_3 * pixelSize.Height / (float)div;
                pointBuffer[2].X = anchor.X + nextColumnTotal * pixelSize.Width / (float)div;
                pointBuffer[2].Y = anchor.Y;
                pointBuffer[3].X = anchor.X + textNextColumnTotal * pixelSize.Width / (float)div;
                pointBuffer[3].Y = anchor.Y;
                // The buffer is pinned only for the call, and it must hold at least four points.
                fixed (PointF* pb = pointBuffer)
                  _drawManager.DrawPixelPolygon(pb, 4, chartHelper.BrushOffset + i, chartHelper.PenOffset);
              }
            }
            break;
          // Splits one triangle into three smaller triangles that meet at an inner point, one per
          // value. Missing values count as zero, and an all-zero sum returns before anything is
          // drawn.
          case ChartType.CubeDiagramArea3:
            {
              decimal x1 = Math.Abs(GetValue(values, 0, description.SingleObjects));
              decimal x2 = GetLength(values, description.SingleObjects) > 1 ? Math.Abs(GetValue(values, 1, description.SingleObjects)) : 0;
              decimal x3 = GetLength(values, description.SingleObjects) > 2 ? Math.Abs(GetValue(values, 2, description.SingleObjects)) : 0;
              decimal sum = x1 + x2 + x3;
              if (sum == 0)
                return;

              float actWidth = (float)Math.Sqrt((double)(sum / div)) * pixelSize.Width;
              float actHeight = (float)Math.Sqrt((double)(sum / div)) * pixelSize.Height * SIN_PI_3;
              anchor = AlignAnchor(anchor, description.Alignment, new SizeF(actWidth, actHeight));
              anchor.X -= 0.5f * actWidth;
              anchor.Y += 0.5f * actHeight;
              rect = new RectangleF(anchor.X,
                                      anchor.Y - actHeight,
                                      actWidth,
                                      actHeight);

              float maxDiagramHeight = actHeight * (float)(x3 / sum);
              // Before adjustment the inner point's x sits at the x1 share of the base. When x1
              // and x2 are both zero it falls back to the middle.
              float x2x3Width = (x1 + x2 == (decimal)0) ? actWidth / 2 : actWidth * (float)(x1 / (x1 + x2));
              // The x moves toward the centre as the point rises, so that it stays inside the
              // triangle; e.g. x1=3, x2=1, x3=0 gives height 0 and x at 0.75 of the width, while
              // x1=1, x2=1, x3=2 gives half height and x at the middle.
              x2x3Width = actWidth / 2 + (x2x3Width - actWidth / 2) * (actHeight - maxDiagramHeight) / actHeight;
              // The buffer is changed in place between calls, so each triangle keeps the inner
              // point at index 2 and only swaps the outer corners.
              fixed (PointF* p = pointBuffer)
              {
                *p = anchor;
                (p + 1)->X = anchor.X + actWidth / 2;
                (p + 1)->Y = anchor.Y - actHeight;
                (p + 2)->X = anchor.X + x2x3Width;
                (p + 2)->Y = anchor.Y - maxDiagramHeight;
                _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset, chartHelper.PenOffset);

                // Replacing the bottom-left corner with the bottom-right one gives the right-hand
                // triangle for the second value.
                p->X = anchor.X + actWidth;
                _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset + 1, chartHelper.PenOffset);

                *(p + 1) = anchor;
                // With bottom-right, bottom-left and the inner point, this is the bottom triangle
                // for the third value; its height maxDiagramHeight over the full base gives it an
                // x3/sum share of the area.
                _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset + 2, chartHelper.PenOffset);
              }
              break;
            }
          // Splits a rectangle into two quads and two triangles that meet at two inner points at
          // one shared height. Unlike Area3 the height is not scaled by SIN_PI_3.
          case ChartType.CubeDiagramArea4:
            {
              decimal x1 = Math.Abs(GetValue(values, 0, description.SingleObjects));
              decimal x2 = GetLength(values, description.SingleObjects) > 1 ? Math.Abs(GetValue(values, 1, description.SingleObjects)) : 0;
              decimal x3 = GetLength(values, description.SingleObjects) > 2 ? Math.Abs(GetValue(values, 2, description.SingleObjects)) : 0;
              decimal x4 = GetLength(values, description.SingleObjects) > 3 ? Math.Abs(GetValue(values, 3, description.SingleObjects)) : 0;
              decimal sum = x1 + x2 + x3 + x4;
              if (sum == 0)
                return;

              float actWidth = (float)Math.Sqrt((double)(sum / div)) * pixelSize.Width;
              float actHeight = (float)Math.Sqrt((double)(sum / div)) * pixelSize.Height;
              anchor = AlignAnchor(anchor, description.Alignment, new SizeF(actWidth, actHeight));
              anchor.X -= 0.5f * actWidth;
              anchor.Y += 0.5f * actHeight;
              rect = new RectangleF(anchor.X, anchor.Y - actHeight,
                                      actWidth, actHeight);
              // x4Width stays at or below x2Width exactly when x2+x4 <= x1+x3, so this layout puts
              // x1 and x3 in top and bottom quads and x2 and x4 in side triangles; the other
              // branch turns the layout a quarter turn.
              if (x1 + x3 >= x2 + x4)
              {
                // The divisor cannot be zero here because x1+x3 is at least half of a nonzero sum.
                float x3Height = (float)(actHeight * (float)(x3 / (x1 + x3)));
                float x2Width = (float)(1f - 2f * (float)(x2 / sum)) * actWidth;
                float x4Width = (float)(2f * (float)(x4 / sum)) * actWidth;
                fixed (PointF* p = pointBuffer)
                {
                  p->X = anchor.X; p->Y = anchor.Y - actHeight;
                  (p + 1)->X = anchor.X + actWidth; (p + 1)->Y = anchor.Y - actHeight;
                  (p + 2)->X = anchor.X + x2Width; (p + 2)->Y = anchor.Y - x3Height;
                  (p + 3)->X = anchor.X + x4Width; (p + 3)->Y = anchor.Y - x3Height;
                  // Brush 0 fills the top quad between the top edge and the two inner points.
                  _drawManager.DrawPixelPolygon(p, 4, chartHelper.BrushOffset, chartHelper.PenOffset);

                  p->Y = anchor.Y; (p + 1)->Y = anchor.Y;
                  // Moving both outer corners to the bottom edge gives the bottom quad for the
                  // third value.
                  _drawManager.DrawPixelPolygon(p, 4, chartHelper.BrushOffset + 2, chartHelper.PenOffset);

                  p->X = anchor.X + actWidth; p->Y = anchor.Y - actHeight;
                  // The right triangle has the full height as its base and a width of 2*x2/sum of
                  // actWidth, so its area is an x2/sum share.
                  _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset + 1, chartHelper.PenOffset);

                  p->X = anchor.X; (p + 1)->X = anchor.X;
                  *(p + 2) = *(p + 3);
                  // Copying the left inner point over the right one gives the left triangle
                  // (top-left, bottom-left, inner point), whose x4Width makes its share x4/sum.
                  _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset + 3, chartHelper.PenOffset);
                }
              }
              else
              {
                // The divisor x2+x4 is nonzero because this branch needs it to exceed half of a
                // nonzero sum, and the inner points now share one x position.
                float x4Width = actWidth * (float)(x4 / (x2 + x4));
                float x3Height = (float)(1f - 2f * (float)(x1 / sum)) * actHeight;
                float x2Height = (float)(2f * (float)(x3 / sum)) * actHeight;
                fixed (PointF* p = pointBuffer)
                {
                  *p = anchor;
                  (p + 1)->X = anchor.X; (p + 1)->Y = anchor.Y - actHeight;
                  (p + 2)->X = anchor.X + x4Width; (p + 2)->Y = anchor.Y - x3Height;
                  (p + 3)->X = anchor.X + x4Width; (p + 3)->Y = anchor.Y - x2Height;
                  // Brush 3 fills the left quad from the left edge to the two inner points.
                  _drawManager.DrawPixelPolygon(p, 4, chartHelper.BrushOffset + 3, chartHelper.PenOffset);

                  p->X = anchor.X + actWidth; (p + 1)->X = anchor.X + actWidth;
                  // Moving both corners to the right edge gives the right quad for the second
                  // value.
                  _drawManager.DrawPixelPolygon(p, 4, chartHelper.BrushOffset + 1, chartHelper.PenOffset);

                  p->X = anchor.X; p->Y = anchor.Y - actHeight;
                  // The top triangle spans the full width down to x3Height, so its share of the
                  // area is x1/sum.
                  _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset, chartHelper.PenOffset);

                  p->Y = anchor.Y; (p + 1)->Y = anchor.Y;
                  (p + 2)->Y = (p + 3)->Y;
                  // Both bottom corners and the lower inner point form the bottom triangle for the
                  // third value, with an x3/sum share.
                  _drawManager.DrawPixelPolygon(p, 3, chartHelper.BrushOffset + 2, chartHelper.PenOffset);
                }
              }
              break;
            }
          // Draws nested ellipses whose sizes follow the square root of the running total, so each
          // ring's area matches its value's share.
          case ChartType.CubeDiagramAreaHorizon:
            {
              div = (decimal)Math.Sqrt((double)div);
              decimal total = 0;
              for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                total += Math.Abs(GetValue(values, i, description.SingleObjects));
              total = (decimal)Math.Sqrt((double)total);
              // Here the aligned anchor stays the ellipse centre, and the rect is built
              // symmetrically around it.
              anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * (float)(total / div), pixelSize.Height * (float)(total / div)));
              rect = new RectangleF(anchor.X - (float)(0.5 * pixelSize.Width * (double)(total / div)),
                                      anchor.Y - (float)(0.5 * pixelSize.Height * (double)(total / div)),
                                      pixelSize.Width * (float)(total / div), pixelSize.Height * (float)(total / div));

              total = 0;
              for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
              {
                if (GetValue(values, i, description.SingleObjects) == 0)
                  continue;
                float textDrawNextColumnTotal = (float)Math.Sqrt((double)total);
                total += Math.Abs(GetValue(values, i, description.SingleObjects));
                float nextColumnTotal = (float)Math.Sqrt((double)total);
                // Index 0 fills a full ellipse while later values draw a ring between the previous
                // and new size. If the first value is zero, the next value's ring has an inner
                // size of zero.
                if (i == 0)
                  _drawManager.DrawPixelEllipse(anchor, pixelSize.Width * nextColumnTotal / (float)div, pixelSize.Height * nextColumnTotal / (float)div, chartHelper.BrushOffset + i, chartHelper.PenOffset);
                else
                  _drawManager.DrawPixelRing(anchor, pixelSize.Width * nextColumnTotal / (float)div, pixelSize.Height * nextColumnTotal / (float)div, pixelSize.Width * textDrawNextColumnTotal / (float)div, pixelSize.Height * textDrawNextColumnTotal / (float)div, chartHelper.BrushOffset + i, chartHelper.PenOffset);
              }
            }
            break;
        }

        // Labels are placed against the rect computed above. For a chart type not handled by the
        // switch the rect stays all zero, so the label point is the origin.
        if (description.LabelType != ChartLabelType.None)
        {
          SizeF fixedSize = pixelSize;
          // The label dimensions use the capped length, so the cube types label only the values
          // they drew.
          PairOf<int> dim = description.SingleObjects ? new PairOf<int>(1, length) : new PairOf<int>(length, 1);
          // Top and Bottom anchor at the rect's left corners, while Left and Right anchor at the
          // middle of the matching side. Any other position draws no label.
          switch (description.LabelPosition)
          {
            case ChartLabelPosition.Top:
              DrawChartLabel(chartHelper, values, columns, dim, ref description, new PointF(rect.Left, rect.Top), fixedSize, ChartLabelPrefix.Brushes, objectNames);
              break;
            case ChartLabelPosition.Bottom:
              DrawChartLabel(chartHelper, values, columns, dim, ref description, new PointF(rect.Left, rect.Bottom), fixedSize, ChartLabelPrefix.Brushes, objectNames);
              break;
            case ChartLabelPosition.Left:
              DrawChartLabel(chartHelper, values, columns, dim, ref description, new PointF(rect.Left, rect.Top + 0.5f * rect.Height), fixedSize, ChartLabelPrefix.Brushes, objectNames);
              break;
            case ChartLabelPosition.Right:
              DrawChartLabel(chartHelper, values, columns, dim, ref description, new PointF(rect.Right, rect.Top + 0.5f * rect.Height), fixedSize, ChartLabelPrefix.Brushes, objectNames);
              break;
          }
        }
      }
    }
    #endregion
  }
}
