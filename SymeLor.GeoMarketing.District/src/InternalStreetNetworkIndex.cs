namespace SymeLor.GeoMarketing.District
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Drawing;
    using SymeLor.GeoMarketing.Backend;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    /// <summary>
    ///
    /// an index of a street nertwork alongside with the method needed for isochrones calculation
    ///
    /// </summary>
    internal class InternalStreetNetworkIndex : IStreetNetworkIndex
    {
        #region members
        /// <summary>
        /// Layer subtype names are compared as the enum's ToString() text, because layer metadata
        /// stores the subtype as a string.
        /// </summary>
        private static readonly string SUBTYPE_HIGHWAY = DomainSubtype_Transport.Highway.ToString();
        private static readonly string SUBTYPE_MAJOR = DomainSubtype_Transport.NetworkClass3.ToString();
        private static readonly string SUBTYPE_FERRY = DomainSubtype_Transport.Ferry.ToString();

        /// <summary>
        /// Holds one entry per country network, and the array position doubles as the network
        /// number in the upper 32 bits of the IsMajorLayer cache key.
        /// </summary>
        private RoutingIndex[] _indices;
        private SpeedProfile _profile;
        /// <summary>
        /// -1 means "not yet counted", and the first call to either count method fills both
        /// counters in one pass.
        /// </summary>
        private int _normalEdgeCount = -1;
        private int _expressEdgeCount = -1;
        /// <summary>
        /// Caches the major-layer decision per layer key so metadata is read once per layer. It is
        /// a plain Dictionary, so concurrent callers are not guarded.
        /// </summary>
        private Dictionary<long, bool> _isMajorLayer = new Dictionary<long, bool>();
        #endregion

        #region construction
        /// <summary>
        /// constructes a new street network index out of a set of routing indices
        /// </summary>
        /// <param name="indices">indices for different country-wide networks</param>
        /// <param name="profile">the speed profile used for time computation on the edge's minutes</param>
        public InternalStreetNetworkIndex(IRoutingIndex[] indices, SpeedProfile profile)
        {
            _profile = profile;
            // Each entry is cast with "as", so a non-RoutingIndex element becomes null and fails
            // at LoadNow below, not here.
            _indices = new RoutingIndex[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                _indices[i] = indices[i] as RoutingIndex;
            }

            /// Loading uncompressed tries into memory to overcome runtime performance issues
            foreach (RoutingIndex ri in _indices)
            {
                // Loads every routing index at construction so that later edge queries hit memory.
                // Construction cost grows with the number of networks.
                ri.LoadNow();
            }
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
            // A negative value is the "not computed" marker, and a network with zero edges stores
            // 0, so it is not recounted.
            if (0 > _normalEdgeCount)
            {
                CalcEdges(epp);
            }

            return _normalEdgeCount;
        }

        /// <summary>
        /// counts the express edges in this index
        /// </summary>
        /// <param name="epp">information on the progress of the calculation</param>
        /// <returns>the number of express edges</returns>
        public int ExpressEdgeCount(EventProgressParam epp)
        {
            if (0 > _expressEdgeCount)
            {
                CalcEdges(epp);
            }

            return _expressEdgeCount;
        }

        /// <summary>
        /// Walks every edge of every network once and fills both counters. Cancelling throws midway
        /// and resets both counters to -1, so later calls recount.
        /// </summary>
        private void CalcEdges(EventProgressParam epp)
        {
            // Both counters are reset together so that a single pass yields consistent normal and
            // express totals.
            _normalEdgeCount
            = _expressEdgeCount
            = 0;

            foreach (RoutingIndex ri in _indices)
            {
                /// bad practice exposing internals like this - might break in the future
                foreach (RoutingEdge re in ri.GetAllEdges())
                {
                    // A progress step is fired for every edge, normal or express, so progress
                    // covers the full edge total.
                    epp.FireStep();
                    if (epp.Cancelled)
                    {
                        _normalEdgeCount
                        = _expressEdgeCount
                        = -1;
                        throw new TransactionCancelledException();
                    }

                    if (re.IsExpress)
                    {
                        ++_expressEdgeCount;
                    }
                    else
                    {
                        ++_normalEdgeCount;
                    }
                }
            }
        }

        /// <summary>
        /// iterates the normal edges in this index
        /// </summary>
        /// <param name="callback">a delegate that gets called for each edge of this index</param>
        /// <param name="epp">information on the progress of the calculation</param>
        public void ForEachNormalEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp)
        {
            // Key is the start vertex and value is the minutes plus end vertex, the same shape the
            // external index stores in its trees.
            foreach (RoutingIndex ri in _indices)
            {
                /// bad practice exposing internals like this - might break in the future
                foreach(RoutingEdge current in ri.GetAllEdges())
                {
                    RoutingEdge re = current;
                    if (!re.IsExpress)
                    {
                        epp.FireStep();
                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }

                        // The start vertex becomes the tree key, and the Vertex constructor
                        // computes its Hilbert code.
                        Vertex key = new Vertex(re.StartPoint.GeoPosition, re.StartPoint.Level);
                        SimpleIsochronesSegment value = new SimpleIsochronesSegment(re.Minutes(_profile), new Vertex(re.EndPoint.GeoPosition, re.EndPoint.Level));
                        callback(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// iterates the express edges in this index
        /// </summary>
        /// <param name="callback">a delegate that gets called for each edge of this index</param>
        /// <param name="epp">information on the progress of the calculation</param>
        public void ForEachExpressEdge(BTreeIteratorCallback<Vertex, SimpleIsochronesSegment> callback, EventProgressParam epp)
        {
            // This mirrors ForEachNormalEdge with the IsExpress test inverted. Progress steps are
            // fired only for edges that are passed to the callback.
            foreach (RoutingIndex ri in _indices)
            {
                /// bad practice exposing internals like this - might break in the future
                foreach (RoutingEdge current in ri.GetAllEdges())
                {
                    RoutingEdge re = current;
                    if (re.IsExpress)
                    {
                        epp.FireStep();
                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }

                        Vertex key = new Vertex(re.StartPoint.GeoPosition, re.StartPoint.Level);
                        SimpleIsochronesSegment value = new SimpleIsochronesSegment(re.Minutes(_profile), new Vertex(re.EndPoint.GeoPosition, re.EndPoint.Level));
                        callback(key, value);
                    }
                }
            }
        }
        #endregion

        #region access
        /// <summary>
        /// returns all edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetAllEdges(Vertex vertex)
        {
            // All networks append into one list, so an edge present in two networks appears twice
            // in the result.
            List<RoutingEdge> edges = new List<RoutingEdge>();
            RoutingVertex rv;
            rv.GeoPosition = vertex.Point;
            rv.Level = vertex.Z;
            foreach (RoutingIndex ri in _indices)
            {
                // The null third argument differs from the two-argument calls in the
                // MultiRouterEdge-based methods below.
                ri.GetTouchingEdges_Impl(rv, edges, null);
            }

            // Only the end vertex and minutes are kept, and the start vertex is implied by the
            // query.
            List<SimpleIsochronesSegment> ret = new List<SimpleIsochronesSegment>(edges.Count);
            foreach (RoutingEdge re in edges)
            {
                ret.Add(new SimpleIsochronesSegment(re.Minutes(_profile), new Vertex(re.EndPoint.GeoPosition, re.EndPoint.Level)));
            }

            return ret;
        }

        /// <summary>
        /// returns the normal edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all normal edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetNormalEdges(Vertex vertex)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            RoutingVertex rv;
            rv.GeoPosition = vertex.Point;
            rv.Level = vertex.Z;
            foreach (RoutingIndex ri in _indices)
            {
                ri.GetTouchingEdges_Impl(rv, edges, null);
            }

            List<SimpleIsochronesSegment> ret = new List<SimpleIsochronesSegment>(edges.Count);
            foreach (RoutingEdge re in edges)
            {
                if (!re.IsExpress)
                {
                    ret.Add(new SimpleIsochronesSegment(re.Minutes(_profile), new Vertex(re.EndPoint.GeoPosition, re.EndPoint.Level)));
                }
            }

            return ret;
        }

        #endregion

        #region
        /// <summary>
        /// The key packs the network index into the upper 32 bits and the layer id into the lower
        /// 32. For example, network 2 with layer 7 gives (2&lt;&lt;32)|7.
        /// </summary>
        private bool IsMajorLayer(long extLayerId)
        {
            if (_isMajorLayer.ContainsKey(extLayerId))
            {
                return _isMajorLayer[extLayerId];
            }

            // Splits the packed key back into its network position in _indices and its layer id.
            int networkIdx = (int) (extLayerId >> 32);
            int layerId = (int) extLayerId;
            Layer layer = _indices[networkIdx].Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, layerId)) as Layer;

            // A missing layer or one without subtype metadata is cached as minor, so every edge in
            // it is treated as minor.
            if (layer == null)
            {
                _isMajorLayer[extLayerId] = false;
                return false;
            }

            if (!layer.Metadata.ContainsKey("LayerSubtype"))
            {
                _isMajorLayer[extLayerId] = false;
                return false;
            }

            string subType = layer.Metadata["LayerSubtype"];
            // Highway, NetworkClass3 and Ferry layers all count as major, and any other subtype
            // counts as minor.
            if (subType.Equals(SUBTYPE_HIGHWAY) || subType.Equals(SUBTYPE_MAJOR) || subType.Equals(SUBTYPE_FERRY))
            {
                _isMajorLayer[extLayerId] = true;
                return true;
            }

            _isMajorLayer[extLayerId] = false;
            return false;

        }
        #endregion


        /// <summary>
        /// returns the major, normal edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <param name="forbiddenEdges">A list of forbidden edges (probably because we have already consumed those) </param>
        /// <returns>all normal edges touching this vertex</returns>
        public IEnumerable<KeyValuePair<float, RoutingVertex>> GetMajorNormalEdges(RoutingVertex vertex, Dictionary<StreetNetworkGraphRouter.MultiRouterEdge, bool> forbiddenEdges)
        {
            List<RoutingEdge> reList = new List<RoutingEdge>();
            for (int idxIdx = 0; idxIdx < _indices.Length; ++idxIdx)
            {
                RoutingIndex index = _indices[idxIdx];
                // Shifts the network position into the upper half of the key used by IsMajorLayer.
                long idxKey = (long) idxIdx << 32;
                reList.Clear();
                // The list is cleared per network, so idxIdx stays paired with the edges it came
                // from when MultiRouterEdge keys are built.
                index.GetTouchingEdges_Impl(vertex, reList, null);

                foreach (RoutingEdge re in reList)
                {
                    // The upper 32 bits of ExtendedObjectIndex are taken as the layer id and ORed
                    // with the network key. Because >> binds tighter than |, the shift applies to
                    // the object index only.
                    if (!re.IsExpress && IsMajorLayer(idxKey | re.ExtendedObjectIndex >> 32) && !forbiddenEdges.ContainsKey(new StreetNetworkGraphRouter.MultiRouterEdge(idxIdx, re.ExtendedObjectIndex)))
                    {
                        // Results are produced lazily, so forbiddenEdges and the layer cache are
                        // read while the caller enumerates, not when the method is called.
                        yield return new KeyValuePair<float, RoutingVertex>(re.Minutes(_profile), re.EndPoint);
                    }
                }
            }
        }

        /// <summary>
        /// returns the minor, normal edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <param name="forbiddenEdges">A list of forbidden edges (probably because we have already consumed those) </param>
        /// <returns>all normal edges touching this vertex</returns>
        public IEnumerable<KeyValuePair<float, RoutingVertex>> GetMinorNormalEdges(RoutingVertex vertex, Dictionary<StreetNetworkGraphRouter.MultiRouterEdge, bool> forbiddenEdges)
        {
            List<RoutingEdge> reList = new List<RoutingEdge>();
            for (int idxIdx = 0; idxIdx < _indices.Length; ++idxIdx)
            {
                RoutingIndex index = _indices[idxIdx];
                long idxKey = (long) idxIdx << 32;
                reList.Clear();
                index.GetTouchingEdges_Impl(vertex, reList, null);
    
                foreach (RoutingEdge re in reList)
                {
                    // This is the exact complement of GetMajorNormalEdges on the layer test, so
                    // every non-express, non-forbidden edge lands in one of the two.
                    if (!re.IsExpress && !IsMajorLayer(idxKey | re.ExtendedObjectIndex >> 32) && !forbiddenEdges.ContainsKey(new StreetNetworkGraphRouter.MultiRouterEdge(idxIdx, re.ExtendedObjectIndex)))
                    {
                        yield return new KeyValuePair<float, RoutingVertex>(re.Minutes(_profile), re.EndPoint);
                    }
                }
            }
        }
        
        /// <summary>
        /// returns the express edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <param name="forbiddenEdges">A list of forbidden edges (probably because we have already consumed those) </param>
        /// <returns>all express edges touching this vertex</returns>
        public IEnumerable<KeyValuePair<float, RoutingVertex>> GetExpressEdges(RoutingVertex vertex, Dictionary<StreetNetworkGraphRouter.MultiRouterEdge, bool> forbiddenEdges)
        {
            List<RoutingEdge> reList = new List<RoutingEdge>();
            for (int idxIdx = 0; idxIdx < _indices.Length; ++idxIdx)
            {
                RoutingIndex index = _indices[idxIdx];
                reList.Clear();
                index.GetTouchingEdges_Impl(vertex, reList, null);
                foreach (RoutingEdge re in reList)
                {
                    // A forbidden edge is identified by its network position plus its full
                    // ExtendedObjectIndex, so the same object in two networks is distinct.
                    if (re.IsExpress && !forbiddenEdges.ContainsKey(new StreetNetworkGraphRouter.MultiRouterEdge(idxIdx, re.ExtendedObjectIndex)))
                    {
                        yield return new KeyValuePair<float, RoutingVertex>(re.Minutes(_profile), re.EndPoint);
                    }
                }
            }
        }


        /// <summary>
        /// returns the normal edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <param name="forbiddenEdges">A list of forbidden edges (probably because we have already consumed those) </param>
        /// <returns>all normal edges touching this vertex</returns>
        public IEnumerable<KeyValuePair<float, RoutingVertex>> GetNormalEdges(RoutingVertex vertex, Dictionary<StreetNetworkGraphRouter.MultiRouterEdge, bool> forbiddenEdges)
        {
            List<RoutingEdge> reList = new List<RoutingEdge>();
            for (int idxIdx = 0; idxIdx < _indices.Length; ++idxIdx)
            {
                RoutingIndex index = _indices[idxIdx];
                reList.Clear();
                index.GetTouchingEdges_Impl(vertex, reList, null);
                foreach (RoutingEdge re in reList)
                {
                    if (!re.IsExpress && !forbiddenEdges.ContainsKey(new StreetNetworkGraphRouter.MultiRouterEdge(idxIdx, re.ExtendedObjectIndex)))
                    {
                        yield return new KeyValuePair<float, RoutingVertex>(re.Minutes(_profile), re.EndPoint);
                    }
                }
            }
        }

        /// <summary>
        /// returns the express edges of this portion of the street network at a certain point
        /// </summary>
        /// <param name="vertex">the vertex in question</param>
        /// <returns>all express edges touching this vertex</returns>
        public IEnumerable<SimpleIsochronesSegment> GetExpressEdges(Vertex vertex)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            RoutingVertex rv;
            rv.GeoPosition = vertex.Point;
            rv.Level = vertex.Z;
            foreach (RoutingIndex ri in _indices)
            {
                ri.GetTouchingEdges_Impl(rv, edges, null);
            }

            List<SimpleIsochronesSegment> ret = new List<SimpleIsochronesSegment>(edges.Count);
            foreach (RoutingEdge re in edges)
            {
                if (re.IsExpress)
                {
                    ret.Add(new SimpleIsochronesSegment(re.Minutes(_profile), new Vertex(re.EndPoint.GeoPosition, re.EndPoint.Level)));
                }
            }

            return ret;
        }

        /// <summary>
        /// returns true if this index has a normal edge at the specified vertex
        /// </summary>
        /// <param name="vertex">the vertex to test</param>
        /// <returns>true if the given vertex has a normal edge</returns>
        public bool HasNormalEdge(Vertex vertex)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            RoutingVertex rv;
            rv.GeoPosition = vertex.Point;
            rv.Level = vertex.Z;
            foreach (RoutingIndex ri in _indices)
            {
                ri.GetTouchingEdges_Impl(rv, edges, null);
            }

            foreach (RoutingEdge re in edges)
            {
                if (!re.IsExpress)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// returns true if this index has an express edge at the specified vertex
        /// </summary>
        /// <param name="vertex">the vertex to test</param>
        /// <returns>true if the given vertex has an express edge</returns>
        public bool HasExpressEdge(Vertex vertex)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            RoutingVertex rv;
            rv.GeoPosition = vertex.Point;
            rv.Level = vertex.Z;
            foreach (RoutingIndex ri in _indices)
            {
                ri.GetTouchingEdges_Impl(rv, edges, null);
            }

            foreach (RoutingEdge re in edges)
            {
                if (re.IsExpress)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// adapts a geographic point to the network
        /// </summary>
        /// <param name="geoPoint">a geographic point</param>
        /// <returns>a adapted vertex</returns>
        public Vertex SnapPoint(Point geoPoint)
        {
            // first try 20m each direction
            RoutingVertex? temp = RoutingIndex.NextVertex(_indices, geoPoint, true, 0.02f);
            // The strict 0.02 search runs first and the wider 10-unit search runs only when
            // nothing is found. The comments above read these radii as 20m and 10km.
            if (!temp.HasValue)
            {
                // otherwise use a generous radius of 10km...
                temp = RoutingIndex.NextVertex(_indices, geoPoint, false, 10f);
            }

            if (temp.HasValue)
            {
                return new Vertex(temp.Value.GeoPosition, temp.Value.Level);
            }
            else
            {
                // When both searches fail, the result is a vertex at (0,0) on level 0, and callers
                // cannot tell it apart from a real point there.
                return new Vertex(new Point(0, 0), 0);
            }
        }
    }
}
