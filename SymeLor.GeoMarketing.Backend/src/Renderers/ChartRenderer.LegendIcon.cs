// ReSharper disable RedundantUsingDirective
using System;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// Draws one legend swatch for the chart type in cd into rect: symbol charts use the passed
        /// symbol and all other types use the passed brush. The Strip and StripBlend types draw
        /// nothing.
        /// </summary>
        private void DrawLegendIcon(DrawManager dm, DrawManagerBuffer dmBuffer, ref ChartDescription cd, BrushDescription brush, SymbolDescription symbol, RectF rect)
        {
            // The symbol is sized to 90% of the rect height, uses layout size fixation and hot
            // spot (50, 50), and is drawn at the rect centre converted to clip-box pixels.
            if (cd.Type == ChartType.ScaledSymbol || cd.Type == ChartType.BarsSymbol)
            {
                symbol.Size = 0.9f * rect.AbsHeight;
                symbol.Fixation = SizeFixationType.Layout;
                symbol.HotSpot = new PointF(50, 50);
                dm.InitSymbols(1);
                dm.SetupSymbol(0, symbol, _owner.Project);
                dm.DrawPixelSymbol(dm.LDC.FromLayoutToClipBoxPixel_Float(new PointF((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2)), 0);
            }
            else
            {
                dm.InitBrushes(1);
                dm.SetupBrush(0, brush);
                switch (cd.Type)
                {
                    case ChartType.Pie2D:
                    case ChartType.PointBlend:
                    case ChartType.PieLying:
                    case ChartType.TriangleBlend:
                    case ChartType.InvTriangle:
                    case ChartType.InvTriangleBlend:

                    case ChartType.Star:
                    case ChartType.StarBlend:
                    case ChartType.WindRose:
                    case ChartType.WindRoseBlend:
                    case ChartType.Diamond:
                    case ChartType.DiamondBlend:
                        {
                            // Both dimensions come from the rect width, so the segment's scale
                            // follows the width only; it is drawn from the left edge at
                            // mid-height.
                            SizeF targetsize = dm.LDC.FromLayoutToClipBoxPixel(new SizeF(rect.AbsWidth, rect.AbsWidth));
                            dm.DrawPixelStandingSegment((PointF)dm.LDC.FromLayoutToClipBoxPixel(new PointF(rect.Left, (rect.Top + rect.Bottom) / 2)), 1.6f * targetsize.Width, 1.6f * targetsize.Height, 0, 345.0f, 30.0f);
                        }
                        break;
                    case ChartType.RingLying:
                    case ChartType.SphereBlend:
                    case ChartType.Pin:
                    case ChartType.PinBlend:
                    case ChartType.Ring:
                    case ChartType.RingBlend:
                        {
                            SizeF targetsize = dm.LDC.FromLayoutToClipBoxPixel(new SizeF(rect.AbsWidth, rect.AbsWidth));
                            dm.DrawPixelStandingRingSegment((PointF)dm.LDC.FromLayoutToClipBoxPixel(new PointF(rect.Left, (rect.Top + rect.Bottom) / 2)), 0.8f * targetsize.Width, 0.5f * targetsize.Width, 0, 345, 30);
                        }
                        break;
                    case ChartType.Box:
                    case ChartType.BoxBlend:
                    case ChartType.Needle:
                    case ChartType.NeedleBlend:
                        {
                            // The box uses a square whose side is the rect height, measured from
                            // the left edge, and converts it to pixels before anchoring it at the
                            // bottom-left corner.
                            RectF realrect = dm.LDC.FromLayoutToClipBoxPixel(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom));
                            dm.DrawPixelBox(new PointF(realrect.Left, realrect.Bottom), 0.6f * realrect.AbsWidth, 0.6f * realrect.AbsHeight, 0.5f * realrect.AbsWidth, 0);
                        }
                        break;
                    default:
                        {
                            dm.ClearObject(dmBuffer);
                            // Setting the width equal to the height before building the box makes
                            // the 10% horizontal insets below use the height as well.
                            rect.Right = rect.Left + rect.AbsHeight;
                            dm.AddLayoutBox(new RECTANGLE(new RectF(rect.Left + 0.1f * rect.AbsWidth, rect.Top - 0.1f * rect.AbsHeight, rect.Left + 0.9f * rect.AbsWidth, rect.Bottom + 0.1f * rect.AbsHeight)), dmBuffer);
                            dm.DrawObject(0, -1, 0, dmBuffer);
                        }
                        break;
                    case ChartType.Ellipse:
                        {
                            dm.ClearObject(dmBuffer);
                            rect.Right = rect.Left + rect.AbsHeight;
                            dm.AddLayoutEllipse(new RECTANGLE(new RectF(rect.Left + 0.1f * rect.AbsWidth, rect.Top - 0.1f * rect.AbsHeight, rect.Left + 0.9f * rect.AbsWidth, rect.Bottom + 0.1f * rect.AbsHeight)), dmBuffer);
                            dm.DrawObject(0, -1, 0, dmBuffer);
                        }
                        break;
                    case ChartType.CakeSphere:
                        {
                            RectF realrect = dm.LDC.FromLayoutToClipBoxPixel(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom));
                            // Radius is 90% of the pixel square's width, and the centre sits 45%
                            // across it at mid-height.
                            float radius = 0.9f * realrect.AbsWidth;
                            PointF center = new PointF(realrect.Left + 0.45f * realrect.AbsWidth, (realrect.Top + realrect.Bottom) / 2);
                            dm.DrawPixelSphere(center, radius, 0.9f * realrect.AbsHeight, 0);
                       }
                        break;
                    case ChartType.Strip:
                    case ChartType.StripBlend:
                        break;
                }
            }
        }

        /// <summary>
        /// Rounds the value to a nice number and adjusts size so that size raised to scalePower
        /// stays proportional to value. A zero value sets size to zero and returns 0, while a zero
        /// size returns 0 and leaves both unchanged. The value is first scaled to what targetSize
        /// would represent.
        /// </summary>
        private int ScaleLegendSizeNice(ref decimal value, ref float size, float targetSize, int scalePower)
        {
            if (value == 0)
            {
                size = 0;
                return 0;
            }
            if (size == 0)
                return 0;
            // Example: value 100, size 10, targetSize 20 and scalePower 2 give 100 * 2^2 = 400. A
            // ratio too large for decimal throws OverflowException on the cast.
            decimal scaledValue = (value * (decimal)(Math.Pow((targetSize / size), scalePower)));
            #region nice rounding of value and size
            int scalePw = 0;
            int valueElements = 0;
            int firstDigit = 0;
            // Normalises scaledValue into [1, 10). firstDigit counts the divisions and
            // valueElements counts the multiplications needed to restore the magnitude.
            while (scaledValue >= 10)
            {
                firstDigit++;
                scaledValue /= 10;
            }
            while (scaledValue < 1)
            {
                valueElements++;
                scaledValue *= 10;
                scalePw++;
            }
            // Mantissas below 3 round down to half steps (1, 1.5, 2, 2.5), and the others round
            // down to whole digits. Example: 0.23 becomes 2.3, then 4.6, then 4, then 2, and
            // finally 0.2, with scalePw 2.
            if (scaledValue < 3)
            {
                scaledValue *= 2;
                scaledValue = Math.Floor(scaledValue);
                scaledValue /= 2;
                if (firstDigit == 0)
                    scalePw++;
            }
            else
                scaledValue = Math.Floor(scaledValue);
            for (int i = 0; i < firstDigit; i++)
                scaledValue *= 10;
            for (int i = 0; i < valueElements; i++)
                scaledValue /= 10;
            // The size is rescaled by the value ratio to the power 1/scalePower. In the 400
            // example, the mantissa 4 stays 4, so size becomes 10 * sqrt(400 / 100) = 20.
            size = size * (float)Math.Pow((double)(scaledValue / value), (1.0d / scalePower));
            value = scaledValue;
            #endregion
            // scalePw equals valueElements, plus one when the half-step branch ran without any
            // division. For 0.2 it returns 2, and for 400 it returns 0.
            return scalePw;
        }
    }
}
