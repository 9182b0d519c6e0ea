/*
 * Declares an internal contract for a graph of street segments keyed by vertex, with normal and
 * express edges that can be counted, walked through a B-tree iterator callback, listed per vertex
 * or tested for presence.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;

using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.District {
    interface IStreetNetworkIndex {
        /// <summary>
        /// Counts and full walks take an EventProgressParam, while per-vertex lookups do not.
        /// </summary>
        int NormalEdgeCount(EventProgressParam epp);
        int ExpressEdgeCount(EventProgressParam epp);

        void ForEachNormalEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp);
        void ForEachExpressEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp);

        IEnumerable<SimpleIsochronesSegment> GetAllEdges(Vertex vertex);
        IEnumerable<SimpleIsochronesSegment> GetNormalEdges(Vertex vertex);
        IEnumerable<SimpleIsochronesSegment> GetExpressEdges(Vertex vertex);

        bool HasNormalEdge(Vertex vertex);
        bool HasExpressEdge(Vertex vertex);
    }
}
