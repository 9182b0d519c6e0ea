using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Layer type
    /// </summary>
    public enum LayerType
    {
        /// <summary>Unknown: uninitialized</summary>
        Unknown = -1,

        /// <summary>Default: PolyLine (oriented) layer</summary>
        Polygon = 0,
        /// <summary>Line layer with unoriented LineSections of always straight lines.</summary>
        Line = 1,

        /// <summary>Point layer</summary>
        Point = 2,
        /// <summary>Object layer</summary>
        Object,

        /// <summary>Table layer: objects with values and no geometry</summary>
        Table = 4,

        /// <summary>Layout layer: the object layer under its other name; it holds layout elements
        /// (text, images, OLE objects) instead of geometry.</summary>
        Layout = Object
    }
}
