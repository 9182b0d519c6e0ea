using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary> One stroke of a pen: up to six are drawn on top of each other. </summary>
    internal unsafe struct InternalPen
    {
        public byte penIsOpaque;
        public Gdiplus.Pen* penObject;
        public byte penInside;
    }

    internal unsafe struct InternalBrush
    {
        public Gdiplus.Brush* brushObject;
        public byte brushIsGradient;
        public int gradientType;
        public float gradientAngle;
        public uint foreground;
        public uint background;
    }

    internal unsafe struct InternalFont
    {
        public Gdiplus.Font* fontObject;
        // a line's pixel height as MeasureLayout sizes the layout's text boxes
        public float lineHeight;
        public Gdiplus.Brush* foreground;
        public Gdiplus.Brush* background;
        public SymeLor.GeoMarketing.Shared.FontEffect effect;
        public uint foregroundColor;
        public uint backgroundColor;
    }

    internal unsafe struct InternalSymbol
    {
        public Gdiplus.Image* image;
        public float width;
        public float height;
        public float hotSpotX;
        public float hotSpotY;
    }

    internal unsafe struct InternalShadow
    {
        public Gdiplus.Brush* brushObject;
        public Gdiplus.Pen* penObject;
        public float dx;
        public float dy;
    }

    /// <summary> Header of an edge map: a handle to the managed list of collected edges. </summary>
    internal struct NodeTreeHeader
    {
        public IntPtr Handle;
    }

    /// <summary>
    /// The edges the prism renderer collects in a buffer: each is a line between two pixel
    /// points and the category step it belongs to.
    /// </summary>
    internal struct EdgeMap
    {
        public NodeTreeHeader Header;

        internal struct Edge
        {
            public PointF A, B;
            public int Step;
        }

        internal static unsafe EdgeMap* Create()
        {
            EdgeMap* map = (EdgeMap*)Marshal.AllocHGlobal(sizeof(EdgeMap));
            map->Header.Handle = GCHandle.ToIntPtr(GCHandle.Alloc(new List<Edge>()));
            return map;
        }

        internal static unsafe List<Edge> Of(NodeTreeHeader* tree)
        {
            return (List<Edge>)GCHandle.FromIntPtr(tree->Handle).Target;
        }

        internal static unsafe void Release(NodeTreeHeader* tree)
        {
            GCHandle.FromIntPtr(tree->Handle).Free();
        }
    }
}
