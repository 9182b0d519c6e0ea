using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// The two sides of a routed distance matrix: layer, ID and matching column and the unsorted
    /// indices of the objects taken, in sorted order (A is this layer, B the location layer,
    /// or this layer again). ResultCount and VertexCount give the size of the route result.
    /// </summary>
    internal class DistanceMatrixSources
    {
        /// <summary>
        /// Within: the layer with itself; Nearest: each object to its nearest location; Assigned:
        /// objects to the locations with the same matching value; All: every pair.
        /// </summary>
        public enum RoutingMode
        {
            Within,
            Nearest,
            Assigned,
            All
        }

        public RoutingMode Mode;
        public Layer LayerA;
        public Layer LayerB;
        public Column IdColumnA;
        public Column IdColumnB;
        public Column MatchColumnA;
        public Column MatchColumnB;
        public int[] IndexOrderA;
        public int[] IndexOrderB;
        public int ResultCount;
        public int VertexCount;

        /// <summary>
        /// Keeps the objects of side A marked used; the result maps each old position in
        /// IndexOrderA to the new one (-1 for a dropped object).
        /// </summary>
        public int[] RebuildIndexOrderA(bool[] used)
        {
            return Rebuild(ref IndexOrderA, used);
        }

        public int[] RebuildIndexOrderB(bool[] used)
        {
            return Rebuild(ref IndexOrderB, used);
        }

        private static int[] Rebuild(ref int[] order, bool[] used)
        {
            int[] map = new int[order.Length];
            List<int> kept = new List<int>();
            for (int i = 0; i < order.Length; i++)
            {
                if (i < used.Length && used[i])
                {
                    map[i] = kept.Count;
                    kept.Add(order[i]);
                }
                else
                    map[i] = -1;
            }
            order = kept.ToArray();
            return map;
        }
    }

    /// <summary>
    /// One matching value of an assigned distance matrix: the location with that value and the
    /// target objects that carry it, as unsorted indices and as positions in the input orders.
    /// </summary>
    internal class GroupDescription
    {
        public object Value;
        public int LocationIndex;
        public int LocationInputIndex;
        public int[] TargetIndices;
        public int[] TargetInputIndices;
    }
}
