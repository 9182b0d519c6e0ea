/*
 * Draws a filled, outlined box in oblique projection onto a report graphics surface, for use in
 * PDF chart output. The back faces are drawn first and the visible faces last, so later faces
 * paint over earlier ones.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
    using System;

    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    using Infragistics.Documents.Reports.Graphics;

    public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// Y grows downward here: the box's top edge is at origin.Y - height, and the depth offset
        /// shifts back corners half the depth to the right and half the depth up.
        /// </summary>
        internal static void DrawBoxPdf(
            IGraphics igraphics, 
            bool drawBack, 
            Point origin, 
            float width, 
            float height, 
            float depth)
        {
            Point[] points;
            // The bottom, back and left faces are hidden behind the front face, so callers can
            // skip them when they are not wanted.
            if (drawBack)
            {
                points = new[]
                {
                    new Point(origin.X + 0.5F * depth, origin.Y - 0.5F * depth),
                    new Point(origin.X, origin.Y),
                    new Point(origin.X + width, origin.Y),
                    new Point(origin.X + width + 0.5F * depth, origin.Y - 0.5F * depth),
                };
                igraphics.DrawPolygon(points, PaintMode.FillStroke);
                
                // With origin (10,100), width 20, height 30 and depth 8, the back rectangle starts
                // at (14,66) and is 20 by 30.
                igraphics.DrawRectangle(
                    origin.X + 0.5f * depth,
                    origin.Y - height - 0.5f * depth, 
                    width, 
                    height,
                    PaintMode.FillStroke);
                
                points = new[]
                {
                    new Point(origin.X, origin.Y - height),
                    new Point(origin.X + 0.5F * depth, origin.Y - height - 0.5F * depth),
                    new Point(origin.X + 0.5F * depth, origin.Y - 0.5F * depth),
                    new Point(origin.X, origin.Y),
                };
                igraphics.DrawPolygon(points, PaintMode.FillStroke);
            }
            
            // The top and right faces are always drawn, so the box reads as solid from above and
            // the right.
            points = new[]
            {
                new Point(origin.X, origin.Y - height),
                new Point(origin.X + 0.5F * depth, origin.Y - height - 0.5F * depth),
                new Point(origin.X + width + 0.5F * depth, origin.Y - height - 0.5F * depth),
                new Point(origin.X + width, origin.Y - height),
            };
            igraphics.DrawPolygon(points, PaintMode.FillStroke);
            
            points = new[]
            {
                new Point(origin.X + width + 0.5F * depth, origin.Y - height - 0.5F * depth),
                new Point(origin.X + width + 0.5F * depth, origin.Y - 0.5F * depth),
                new Point(origin.X + width, origin.Y),
                new Point(origin.X + width, origin.Y - height),
            };
            igraphics.DrawPolygon(points, PaintMode.FillStroke);
            
            // The front face is drawn last so that it covers the inner edges of all the faces
            // drawn before it.
            igraphics.DrawRectangle(
                origin.X,
                origin.Y - height,
                width, 
                height, 
                PaintMode.FillStroke);
        }
    }
}
