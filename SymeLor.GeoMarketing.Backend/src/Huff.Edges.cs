using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Huff
    {
        /// <summary>
        /// Marks a missing potential value; the values read are never below 0, so none equals it.
        /// </summary>
        private const double xNoDouble = double.MinValue;

        /// <summary>
        /// The routed distance of the edge from the location; infinity when routing did not reach
        /// the edge from there.
        /// </summary>
        private double GetDistance(MultiRouterEdgeId edgeId, int locationId)
        {
            bool found;
            float distance = _routedDistances.Search(new EdgeLocationPair(edgeId, locationId), out found);
            return found ? distance : double.PositiveInfinity;
        }

        /// <summary>
        /// The potential polygons whose values are projected onto the edge.
        /// </summary>
        private IEnumerable<int> GetPolygonsOn(MultiRouterEdgeId edgeId)
        {
            return _streetPolygonMapping.SearchAll(edgeId);
        }
    }
}
