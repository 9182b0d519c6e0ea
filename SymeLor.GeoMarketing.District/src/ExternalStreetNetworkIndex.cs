namespace SymeLor.GeoMarketing.District
{
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using SymeLor.GeoMarketing.Backend;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    /// <summary>
    /// Serves the same queries from prebuilt trees keyed by start vertex, with normal and express
    /// edges held in separate trees.
    /// </summary>
    internal class ExternalStreetNetworkIndex : IStreetNetworkIndex  
    {
        #region members
        private CachedBTree<Vertex, SimpleIsochronesSegment> _normalNetwork;
        private CachedBTree<Vertex, SimpleIsochronesSegment> _expressNetwork;
        #endregion

        #region construction
		public ExternalStreetNetworkIndex(CachedBTree<Vertex, SimpleIsochronesSegment> normalNetwork, CachedBTree<Vertex, SimpleIsochronesSegment> expressNetwork)
		{
			_normalNetwork = normalNetwork;
			_expressNetwork = expressNetwork;
		}
        #endregion

        #region iteration
        /// <summary>
        /// counts the normal edges in this index
        /// </summary>
        /// <param name="epp">information on the progress of the calculation</param>
        /// <returns>the number of normal edges</returns>
        public int NormalEdgeCount(EventProgressParam epp)
        {
		    // The count comes straight from the tree, and epp is neither fired nor checked for
		    // cancellation.
		    return _normalNetwork.Count;
        }

        /// <summary>
        /// counts the express edges in this index
        /// </summary>
        /// <param name="epp">information on the progress of the calculation</param>
        /// <returns>the number of express edges</returns>
        public int ExpressEdgeCount(EventProgressParam epp)
        {
		    return _expressNetwork.Count;
        }

        /// <summary>
        /// iterates the normal edges in this index
        /// </summary>
        /// <param name="callback">a delegate that gets called for each edge of this index</param>
        /// <param name="epp">information on the progress of the calculation</param>
        public void ForEachNormalEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp)
        {
            // Iteration is delegated to the tree, so progress and cancellation through epp are not
            // applied here.
            _normalNetwork.ForEach(callback);
        }

        /// <summary>
        /// iterates the express edges in this index
        /// </summary>
        /// <param name="callback">a delegate that gets called for each edge of this index</param>
        /// <param name="epp">information on the progress of the calculation</param>
        public void ForEachExpressEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp)
        {
            _expressNetwork.ForEach(callback);
        }
        #endregion

        #region access
        /// <summary>
        /// returns the normal edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all normal edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetNormalEdges(Vertex vertex)
        {
            // Returns every segment stored under this start vertex, and zero segments when the
            // vertex is absent.
            return _normalNetwork.SearchAll(vertex);
        }

        /// <summary>
        /// returns the express edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all express edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetExpressEdges(Vertex vertex)
        {
            return _expressNetwork.SearchAll(vertex);
        }

        /// <summary>
        /// returns all edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetAllEdges(Vertex vertex)
        {
            // Normal segments are listed before express ones. The list returned by SearchAll is
            // extended in place.
            List<SimpleIsochronesSegment> temp = _normalNetwork.SearchAll(vertex);
            temp.AddRange( _expressNetwork.SearchAll(vertex));
            return temp;
        }

        /// <summary>
        /// returns true if this index has a normal edge at the specified vertex
        /// </summary>
        /// <param name="vertex">the vertex to test</param>
        /// <returns>true if the given vertex has a normal edge</returns>
        public bool HasNormalEdge(Vertex vertex)
        {
            // The result is whatever Search writes to the out flag, and the initial true is always
            // overwritten because out parameters must be assigned.
            bool dummy = true;
            _normalNetwork.Search(vertex, out dummy);
            return dummy;
        }

        /// <summary>
        /// returns true if this index has an express edge at the specified vertex
        /// </summary>
        /// <param name="vertex">the vertex to test</param>
        /// <returns>true if the given vertex has an express edge</returns>
        public bool HasExpressEdge(Vertex vertex)
        {
            bool dummy = true;
            _expressNetwork.Search(vertex, out dummy);
            return dummy;
        }
        #endregion
    }
}
