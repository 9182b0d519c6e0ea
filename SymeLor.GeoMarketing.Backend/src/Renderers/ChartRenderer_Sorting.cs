using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Filters;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer
    {
        // sorted data that is needed for drawing
        private class ChartObjectData
        {
            /// <summary>
            /// Index of the map object this entry belongs to.
            /// </summary>
            public int Index;
            public PointF LayoutPoint;
            public double Pos3D;
            public float Size;
        }

        // compare methods needed to sort indices
        private class ChartSizeComparer : IComparer<ChartObjectData>
        {
            public int Compare(ChartObjectData x, ChartObjectData y)
            {
                int cmp = x.Size.CompareTo(y.Size);
                if (cmp != 0)
                {
                    // Larger charts sort first, so smaller ones are drawn later on top.
                    return -cmp; // first objects with biggest size
                }

                // equal sized objects, sort just on 3d-position
                return x.Pos3D.CompareTo(y.Pos3D);
            }
        }

        /// <summary>
        /// Orders by 3-D position alone, ignoring size.
        /// </summary>
        private class ChartPositionComparer : IComparer<ChartObjectData>
        {
            public int Compare(ChartObjectData x, ChartObjectData y)
            {
                // sort on 3d-position
                return x.Pos3D.CompareTo(y.Pos3D);
            }
        }
    }
}
