/*
 * Supplies helpers for the Huff gravitation model: a method that derives a layer name not yet used
 * in the location layer's project, and two value types that pair a network edge id with a location
 * id. The two pair types hold the same data and test equality the same way; they differ only in
 * sort key, so the same edge-location links can be ordered by edge or by location.
 */
#region

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

#endregion

#region

using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;

#endregion

namespace SymeLor.GeoMarketing.Backend
{ // Backend/Huff partial implementation

    /// <summary>
    ///   This class is responsible for creating the results of a huff gravitation model based on an undirected street network and potential values on the streets.
    /// </summary>
    public partial class Huff : IHuff, IDisposable
    {
        #region Helpers

        /// <summary>
        /// Checks the location layer's project for a layer with the candidate name and, while one
        /// exists, tries the name with a counter suffix; e.g. with "Huff" and "Huff(1)" taken, it
        /// returns "Huff(2)".
        /// </summary>
        private string CreateUniqueName(string name)
        {
            var resultName = name;
            int i = 1;
            while (_locationLayer.Project.Layers.GetByName(resultName) != null)
            {
                // The suffix is added to the original name, not to the previous candidate, so
                // names never grow into "Huff(1)(2)".
                resultName = name + "(" + i + ")";
                i++;
            }
            return resultName;
        }

        private struct EdgeLocationPair : IComparable<EdgeLocationPair>, IEquatable<EdgeLocationPair>
        {
            public MultiRouterEdgeId EdgeId;
            public int LocationId;

            public EdgeLocationPair(MultiRouterEdgeId edgeId, int locId)
            {
                EdgeId = edgeId;
                LocationId = locId;
            }

            public bool Equals(EdgeLocationPair other)
            {
                return EdgeId.Equals(other.EdgeId) && LocationId == other.LocationId;
            }

            /// <summary>
            /// Orders by edge first, then location, so sorting puts all locations of one edge next
            /// to each other.
            /// </summary>
            public int CompareTo(EdgeLocationPair other)
            {
                if (!EdgeId.Equals(other.EdgeId))
                    return EdgeId.CompareTo(other.EdgeId);
                else
                    return LocationId.CompareTo(other.LocationId);
            }
        }

        private struct LocationEdgePair : IComparable<LocationEdgePair>, IEquatable<LocationEdgePair>
        {
            public int LocationId;
            public MultiRouterEdgeId EdgeId;

            public LocationEdgePair(int locId, MultiRouterEdgeId edgeId)
            {
                LocationId = locId;
                EdgeId = edgeId;
            }

            public bool Equals(LocationEdgePair other)
            {
                return EdgeId.Equals(other.EdgeId) && LocationId == other.LocationId;
            }

            /// <summary>
            /// Orders by location first, then edge, the mirror of EdgeLocationPair, so sorting
            /// groups all edges of one location together.
            /// </summary>
            public int CompareTo(LocationEdgePair other)
            {
                if (LocationId != other.LocationId)
                    return LocationId.CompareTo(other.LocationId);
                else
                    return EdgeId.CompareTo(other.EdgeId);
            }
        }
        #endregion
    }
} // Backend/Huff partial implementation
