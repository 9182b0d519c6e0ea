/*
 * Keeps a project's street network for routing and snaps positions onto it. Create builds a
 * RoutingTree from line layers and a SnapIndex from that tree inside one transaction. An index
 * loaded from the project starts empty and reads its XML description (express speed, data block
 * offsets, layer keys) on first use through LoadExtendedData, which every query reaches via
 * CheckLoaded. Save writes the tree and snap index blocks before the XML that points at them,
 * while recovery passes only the XML. Edge queries filter the tree's per-vertex direction codes,
 * snapping measures every edge's geometry and falls back to the snap index's nearest vertex, and
 * extended object indices lead back to layer objects through _refLayerLookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Street network of a project for routing: the segments of its layers in a RoutingTree (each
    /// segment from both of its ends, with the usable direction), and a SnapIndex of the segment
    /// end points to find the vertex nearest to a position. Extended object indices hold the
    /// layer's integer key in the high and the physical object index in the low 32 bits.
    /// </summary>
    public class RoutingIndex : ProjectMember, IRoutingIndex
    {
        /// <summary>
        /// Block code given to every RoutingTree this class creates, whether built, loaded or
        /// duplicated.
        /// </summary>
        private const int BLOCKCODE_TREE = 1;

        /// <summary>
        /// Where a position meets the network: the edge, the position along it in percent from
        /// its start point, and the distance of the position from it (km). RoutingIndexId is the
        /// index of the routing index in the array searched; below 0 the position was only
        /// snapped to a vertex, which is then the start point of Edge.
        /// </summary>
        public struct RoadSnap
        {
            public RoutingEdge Edge;
            public float PercentAlongEdge;
            /// <summary>
            /// SnapOnRoad_Impl always writes 0 here; SnapOnRoad then replaces it with the position
            /// of the index in its array.
            /// </summary>
            public int RoutingIndexId;
            public float DistanceToNetwork;
        }

        /// <summary>
        /// Null until Create, DuplicateTo or InitFromXml assigns it; queries reach it only after
        /// CheckLoaded.
        /// </summary>
        private RoutingTree _tree;
        private SnapIndex _snapIndex;
        /// <summary>
        /// Kept in the order given with null entries dropped; CreateXml writes the layerRef
        /// elements in this order.
        /// </summary>
        private ILayer[] _refLayers = new ILayer[0];
        /// <summary>
        /// Keyed by Tools.GetIntKey of the layer key, the value GetGeoObject reads from the high 32
        /// bits; if two layers share an int key, the later one wins.
        /// </summary>
        private Dictionary<int, ILayer> _refLayerLookup = new Dictionary<int, ILayer>();
        /// <summary>
        /// Threshold in km/h; this class only stores it and round-trips it through XML, while the
        /// build hands it to the tree.
        /// </summary>
        private byte _expressSpeed;

        #region Construction

        /// <summary>
        /// Used for a member that already exists in the project: nothing is read here, and the tree
        /// and snap index load lazily on first use.
        /// </summary>
        public RoutingIndex(Project p, string key, string name, ProjectFolder folder, long dataOffset, bool asXml)
            : base(p, key, name, folder, dataOffset, asXml)
        {
            _extendedDataCached = false;
            _disposed = false;
        }

        /// <summary>
        /// Used for new indices (Create, DuplicateTo): no folder, data offset -1 and stored as XML;
        /// the caller must set the tree, snap index and layers.
        /// </summary>
        private RoutingIndex(Project p, string key, string name)
            : base(p, key, name, null, -1, true)
        {
        }

        public override ProjectResourceType MemberType
        {
            get { return ProjectResourceType.RoutingIndex; }
        }

        /// <summary>
        /// Builds a new routing index from the line objects of the layers (all of one project).
        /// Segments at or above expressSpeed km/h are express segments.
        /// </summary>
        public static RoutingIndex Create(string name, Layer[] layers, byte expressSpeed)
        {
            // The project is taken from the first layer, so an empty array throws here.
            Project project = (Project)layers[0].Project;
            RoutingIndex index = new RoutingIndex(project,
                Tools.CreateResourceKey(ProjectResourceType.RoutingIndex, project.CreateMemberKey()), name);
            index._expressSpeed = expressSpeed;
            index.SetLayers(layers);
            // As the geocoder is built: one transaction around the build, whose commit saves the
            // index once its tree and snap index are in memory.
            index.StartAndGetTransaction("TA_BuildRoutingTree");
            try
            {
                // Offset -1 because the tree has no stored block yet; the build fills it.
                index._tree = new RoutingTree(index, -1, BLOCKCODE_TREE);
                BoundingBox bbox;
                // The bounding box the build returns is not used further.
                index._tree.BuildFromLayers(layers, expressSpeed, out bbox);
                index._snapIndex = SnapIndex.BuildFrom(index._tree, project, index._key);
                // Marks the index as loaded, so LoadExtendedData will not replace the built
                // structures with a block read from a data offset that is still -1.
                index._extendedDataCached = true;
                return index;
            }
            catch
            {
                index.RollbackTransaction();
                throw;
            }
            finally
            {
                index.CommitTransaction();
            }
        }

        /// <summary>
        /// Rebuilds both the array and the lookup from scratch, so each call replaces the previous
        /// set of layers.
        /// </summary>
        private void SetLayers(IEnumerable<ILayer> layers)
        {
            List<ILayer> list = new List<ILayer>();
            _refLayerLookup.Clear();
            foreach (ILayer l in layers)
            {
                if (l == null)
                    continue;
                list.Add(l);
                _refLayerLookup[Tools.GetIntKey(l.Key)] = l;
            }
            _refLayers = list.ToArray();
        }

        #endregion

        #region Loading and saving

        private void LoadExtendedData()
        {
            // The flag is tested again under the lock, because callers test it without the lock
            // and two threads could otherwise both load.
            ThreadSync.Enter(this);
            try
            {
                if (_extendedDataCached) return;
                InitFromXml(_project.LoadXmlBlock(_dataOffset, _key));
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        private void InitFromXml(XmlDocument xmlDoc)
        {
            // The root must be a routingIndex element, or the attribute reads below fail.
            XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("/routingIndex");
            _expressSpeed = (byte)XmlTools.ParseIntAttribute(root, "expressSpeed", 0);
            // A block type missing from the XML leaves its offset at -1.
            long edgeOffset = -1, pointOffset = -1, tileOffset = -1;
            foreach (XmlElement dataBlock in root.SelectNodes("dataBlock"))
            {
                long offset = XmlTools.HexToOffset(dataBlock.GetAttribute("offset"));
                switch (dataBlock.GetAttribute("type"))
                {
                    case "edgeIndex": edgeOffset = offset; break;
                    case "vertices": pointOffset = offset; break;
                    case "tiles": tileOffset = offset; break;
                }
            }
            _tree = new RoutingTree(this, edgeOffset, BLOCKCODE_TREE);
            _snapIndex = new SnapIndex(_project, pointOffset, tileOffset, _key);
            List<ILayer> layers = new List<ILayer>();
            foreach (XmlElement layerRef in root.SelectNodes("layerRef"))
            {
                // Layers no longer in the project are skipped, so GetGeoObject returns null for
                // edges whose objects came from them.
                ILayer l = _project.GetLayer(XmlTools.GetStringAttribute(layerRef, "layerId", ""));
                if (l != null) layers.Add(l);
            }
            SetLayers(layers);
            _extendedDataCached = true;
        }

        /// <summary>
        /// With saveBlocks false (recovery information) only the description is built, using the
        /// offsets the blocks currently have.
        /// </summary>
        private XmlDocument CreateXml(bool saveBlocks)
        {
            if (saveBlocks)
            {
                // The blocks are saved first, so the offsets written into the XML below refer to
                // stored data.
                _project.Save(_tree.DataOffset, _key);
                _project.Save(_snapIndex.PointOffset, _key);
                _project.Save(_snapIndex.TileOffset, _key);
            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("routingIndex");
            xmlDoc.AppendChild(root);
            root.SetAttribute("expressSpeed", XmlTools.Format((int)_expressSpeed));
            root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "edgeIndex", _tree.DataOffset));
            root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "vertices", _snapIndex.PointOffset));
            root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "tiles", _snapIndex.TileOffset));
            foreach (ILayer l in _refLayers)
            {
                XmlElement layerRef = xmlDoc.CreateElement("layerRef");
                root.AppendChild(layerRef);
                layerRef.SetAttribute("layerId", l.Key);
            }
            return xmlDoc;
        }

        public override void Save()
        {
            // Loads first, so the tree and snap index exist when their blocks and offsets are
            // written.
            if (!_extendedDataCached) LoadExtendedData();
            _project.ForceMinimumVersion(GetMinimumVersion(false));
            _project.ReactToSave();
            _storedInXml = true;
            // SaveXmlBlock returns where the XML was stored; keeping it lets the next
            // LoadExtendedData find the description.
            _dataOffset = _project.SaveXmlBlock(CreateXml(true), _dataOffset, _key);
            _dirty = false;
            _project.SaveTOC();
        }

        public override void SaveRecoveryInformation(BinaryWriter bw)
        {
            bw.Write(Key);
            bw.Write(CreateXml(false).OuterXml);
            _metadata.WriteState(bw);
        }

        /// <summary>
        /// Reads the XML and metadata state in the order SaveRecoveryInformation wrote them; the
        /// key written before them is not read here.
        /// </summary>
        public override void Recover(BinaryReader br)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(br.ReadString());
            InitFromXml(xmlDoc);
            _metadata.ReadState(br);
            _extendedDataCached = true;
            // Marked dirty so the recovered state is written by the next save.
            _dirty = true;
        }

        public override void Revert()
        {
        }

        public override void LoadNow()
        {
            if (!_extendedDataCached) LoadExtendedData();
        }

        internal override void DeleteData(bool clearUndoStack)
        {
            // A second call returns at once, because the tree and snap index have already been
            // destroyed.
            if (_disposed) return;
            // Loads first, so the tree and snap index objects exist and can release their blocks.
            if (!_extendedDataCached) LoadExtendedData();
            _project.ClearMetadata(_key);
            _tree.Destroy();
            _snapIndex.Destroy();
            if (clearUndoStack)
                ClearUndoStack();
            if (_dataOffset >= 0)
                _project.DeallocateBlock(_dataOffset);
            _dataOffset = -1;
            _extendedDataCached = false;
            base.Dispose(clearUndoStack);
            _disposed = true;
        }

        public override IMemento CreateMemento()
        {
            throw new NotSupportedException();
        }

        public override void RestoreState(IMemento memento)
        {
            throw new NotSupportedException();
        }

        public override long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        protected override void FireUndoStackChanged()
        {
        }

        public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
        }

        public override ushort GetMinimumVersion(bool forExport)
        {
            // Fixed value that Save and DuplicateTo force onto the project as its minimum version.
            return 3072;
        }

        /// <summary>
        /// Copies the index under the same key into newProject. The layers are matched by key
        /// there, so they must have been duplicated first; the snap index is rebuilt from the
        /// copied tree.
        /// </summary>
        internal void DuplicateTo(Project newProject)
        {
            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached) LoadExtendedData();
                newProject.ForceMinimumVersion(GetMinimumVersion(false));

                List<ILayer> layers = new List<ILayer>();
                // A layer key unknown in newProject adds null, which SetLayers then drops.
                foreach (ILayer l in _refLayers)
                    layers.Add(newProject.GetLayer(l.Key));

                RoutingIndex index = new RoutingIndex(newProject, _key, _name);
                index._expressSpeed = _expressSpeed;
                index.SetLayers(layers);
                index._tree = _tree.DuplicateTo(index);
                // The snap index is rebuilt from the copied tree rather than copied, so its blocks
                // belong to newProject.
                index._snapIndex = SnapIndex.BuildFrom(index._tree, newProject, _key);
                // The index joins newProject before Save, which writes through that project.
                newProject.AddMember(index);
                index._extendedDataCached = true;
                index.Save();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        #endregion

        #region Edges

        private void CheckLoaded()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (!_extendedDataCached) LoadExtendedData();
        }

        /// <summary>
        /// Edges at the vertex: direction code 0 is usable both ways, 1 only away from the vertex,
        /// 2 only towards it, 3 (a loop) not at all.
        /// </summary>
        private void CollectEdges(RoutingVertex vertex, List<RoutingEdge> edges, bool outgoing, bool incoming)
        {
            // Each tree entry pairs a direction code with an edge; code 3 and any other value fall
            // through the switch, so such edges never appear.
            foreach (KeyValuePair<byte, RoutingEdge> kvp in _tree.GetValues(vertex))
            {
                switch (kvp.Key)
                {
                    case 0:
                        edges.Add(kvp.Value);
                        break;
                    case 1:
                        if (outgoing) edges.Add(kvp.Value);
                        break;
                    case 2:
                        if (incoming) edges.Add(kvp.Value);
                        break;
                }
            }
        }

        internal void GetOutgoingEdges_Impl(RoutingVertex vertex, List<RoutingEdge> edges, Transaction ta)
        {
            CheckLoaded();
            CollectEdges(vertex, edges, true, false);
        }

        internal void GetIncomingEdges_Impl(RoutingVertex vertex, List<RoutingEdge> edges, Transaction ta)
        {
            CheckLoaded();
            CollectEdges(vertex, edges, false, true);
        }

        /// <summary>
        /// Every traversable edge at the vertex, one-way or not.
        /// </summary>
        internal void GetTouchingEdges_Impl(RoutingVertex vertex, List<RoutingEdge> edges, Transaction ta)
        {
            CheckLoaded();
            CollectEdges(vertex, edges, true, true);
        }

        /// <summary>
        /// The edges a search in the given direction follows from the vertex: away from the centre
        /// the outgoing, towards it the incoming, and all when one-way rules are ignored.
        /// </summary>
        internal void GetEdges_Impl(RoutingVertex vertex, List<RoutingEdge> edges, IsochronDirection direction, Transaction ta)
        {
            CheckLoaded();
            switch (direction)
            {
                case IsochronDirection.FromCenter:
                    CollectEdges(vertex, edges, true, false);
                    break;
                case IsochronDirection.ToCenter:
                    CollectEdges(vertex, edges, false, true);
                    break;
                default:
                    CollectEdges(vertex, edges, true, true);
                    break;
            }
        }

        /// <summary>
        /// With pedestrian the edges usable only towards the vertex are also included, so every
        /// traversable edge is returned.
        /// </summary>
        public ICollection<RoutingEdge> GetOutgoingEdges(RoutingVertex vertex, bool pedestrian)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            CheckLoaded();
            CollectEdges(vertex, edges, true, pedestrian);
            return edges;
        }

        /// <summary>
        /// Mirror of GetOutgoingEdges: with pedestrian the edges usable only away from the vertex
        /// are added.
        /// </summary>
        public ICollection<RoutingEdge> GetIncomingEdges(RoutingVertex vertex, bool pedestrian)
        {
            List<RoutingEdge> edges = new List<RoutingEdge>();
            CheckLoaded();
            CollectEdges(vertex, edges, pedestrian, true);
            return edges;
        }

        internal IEnumerable<RoutingEdge> GetAllEdges()
        {
            CheckLoaded();
            return _tree.GetAllEdges();
        }

        internal RoutingVertex GetVertex(Point geoPos)
        {
            CheckLoaded();
            return _tree.GetVertex(geoPos);
        }

        internal bool ContainsVertex_Impl(RoutingVertex vertex, uint hilbertCode)
        {
            CheckLoaded();
            return _tree.ContainsVertex(vertex, hilbertCode);
        }

        public IGeoObject GetGeoObject(long extendedObjIdx)
        {
            CheckLoaded();
            ILayer layer;
            // Example: (5 << 32) | 7 looks up the layer with int key 5 and object 7. An unknown
            // layer key gives null instead of throwing.
            if (!_refLayerLookup.TryGetValue((int)(extendedObjIdx >> 32), out layer))
                return null;
            // The mask and cast keep the low 32 bits, the object index within that layer.
            return ((Layer)layer).GetGeoObject_Unsorted_Impl((int)(extendedObjIdx & 0xFFFFFFFF));
        }

        public ILayer[] ReferencedLayers
        {
            get
            {
                CheckLoaded();
                // Returns a copy, so callers cannot change the stored layer array.
                return (ILayer[])_refLayers.Clone();
            }
        }

        #endregion

        #region Snapping

        /// <summary>
        /// The point of the network nearest to geoPos within distance (km); distance becomes the
        /// distance found. Null when no segment comes that close.
        /// </summary>
        internal RoadSnap? SnapOnRoad_Impl(Point geoPos, ref float distance)
        {
            CheckLoaded();
            RoadSnap? best = null;
            // Starts at the caller's limit, so only edges within it count; because the test is <=,
            // an equally near edge found later replaces the earlier one.
            float bestDistance = distance;
            foreach (RoutingEdge edge in _tree.GetAllEdges())
            {
                IGeoObject geo = GetGeoObject(edge.ExtendedObjectIndex);
                if (geo == null || geo.PartCount == 0)
                    continue;
                Point[] coords = geo.GetCoords(0);
                // Each segment is stored from both ends; it is measured once, from its first
                // coordinate.
                if (coords.Length < 2 || !edge.StartPoint.GeoPosition.Equals(coords[0]))
                    continue;
                // along sums the segment lengths in km; alongAtBest is the distance from the first
                // coordinate to the nearest point found so far.
                float along = 0, alongAtBest = 0, nearest = float.MaxValue;
                for (int i = 1; i < coords.Length; i++)
                {
                    float partial;
                    // Worked example: pieces of 2 km and 3 km with the nearest point halfway along
                    // the second give alongAtBest 2 + 0.5 × 3 = 3.5 and along 5, so
                    // PercentAlongEdge is 70.
                    float d = GeometryTools.SegmentDistance(coords[i - 1], coords[i], geoPos, out partial);
                    float piece = GeometryTools.GeoDistance(coords[i - 1], coords[i]);
                    if (d < nearest)
                    {
                        nearest = d;
                        alongAtBest = along + partial * piece;
                    }
                    along += piece;
                }
                if (nearest <= bestDistance)
                {
                    bestDistance = nearest;
                    RoadSnap snap = new RoadSnap();
                    snap.Edge = edge;
                    // Geometry of zero total length gives 0 percent, which avoids a division by
                    // zero.
                    snap.PercentAlongEdge = along > 0 ? 100f * alongAtBest / along : 0f;
                    snap.DistanceToNetwork = nearest;
                    snap.RoutingIndexId = 0;
                    best = snap;
                }
            }
            if (best.HasValue)
                distance = bestDistance;
            return best;
        }

        /// <summary>
        /// Snaps onto the nearest segment of any of the indices within maxStreetSnapDistance;
        /// failing that, onto the nearest vertex within maxSnapDistance (RoutingIndexId -1), by
        /// default 10 km as the other callers give it.
        /// </summary>
        public static RoadSnap? SnapOnRoad(IRoutingIndex[] routingIndices, Point geoPos, float maxStreetSnapDistance, float maxSnapDistance = 10f)
        {
            RoadSnap? best = null;
            // One distance is shared by all indices, and each search narrows it, so the last hit
            // in the loop is the nearest one overall.
            float distance = maxStreetSnapDistance;
            for (int i = 0; i < routingIndices.Length; i++)
            {
                RoadSnap? snap = ((RoutingIndex)routingIndices[i]).SnapOnRoad_Impl(geoPos, ref distance);
                if (snap.HasValue)
                {
                    RoadSnap s = snap.Value;
                    s.RoutingIndexId = i;
                    best = s;
                }
            }
            if (best.HasValue)
                return best;

            // The vertex fallback starts again from its own, usually larger, limit.
            distance = maxSnapDistance;
            RoutingVertex? vertex = null;
            for (int i = 0; i < routingIndices.Length; i++)
            {
                RoutingIndex ri = (RoutingIndex)routingIndices[i];
                ri.CheckLoaded();
                RoutingVertex? v = ri._snapIndex.FindClosest(geoPos, false, ri, ref distance);
                if (v.HasValue)
                    vertex = v;
            }
            if (!vertex.HasValue)
                return null;
            RoadSnap vertexSnap = new RoadSnap();
            // Only the end points of the edge are set; a vertex snap is an edge whose start and
            // end are the same vertex.
            vertexSnap.Edge.StartPoint = vertex.Value;
            vertexSnap.Edge.EndPoint = vertex.Value;
            vertexSnap.PercentAlongEdge = 0;
            vertexSnap.RoutingIndexId = -1;
            // This is the value the FindClosest calls left in distance.
            vertexSnap.DistanceToNetwork = distance;
            return vertexSnap;
        }

        /// <summary>
        /// The vertex of the indices nearest to geoPos within maxDistance (km); with snapOnRoad the
        /// nearer end of the nearest segment is taken.
        /// </summary>
        public static RoutingVertex? NextVertex(IRoutingIndex[] routingIndices, Point geoPos, bool snapOnRoad, float maxDistance)
        {
            RoutingVertex? result = null;
            float distance = maxDistance;
            foreach (IRoutingIndex index in routingIndices)
            {
                RoutingIndex ri = (RoutingIndex)index;
                ri.CheckLoaded();
                // distance is shared across the loop in the same way as in SnapOnRoad, so a later
                // index replaces the result only with a closer vertex.
                RoutingVertex? v = ri._snapIndex.FindClosest(geoPos, snapOnRoad, ri, ref distance);
                if (v.HasValue)
                    result = v;
            }
            return result;
        }

        public RoutingVertex? NextVertex(Point geoPoint)
        {
            IRoutingIndex[] self = new IRoutingIndex[] { this };
            // First a tight 0.02 km search that snaps onto the nearest segment; if nothing lies
            // that close, a plain vertex search up to 10 km.
            RoutingVertex? result = NextVertex(self, geoPoint, true, 0.02f);
            if (!result.HasValue)
                result = NextVertex(self, geoPoint, false, 10f);
            return result;
        }

        #endregion

        #region Hierarchy

        public int[] BuildRoutingHierarchy(SpeedProfile[] speedProfiles, IRoutingIndex[] neighbors, BuildRoutingHierarchyCallback callback)
        {
            CheckLoaded();
            int[] result = _tree.BuildRoutingHierarchy(neighbors, speedProfiles, callback);
            // Saved right away so the hierarchy built into the tree is stored.
            Save();
            return result;
        }

        public bool ImportRoutingHierarchy(IRoutingIndex source)
        {
            CheckLoaded();
            RoutingIndex other = source as RoutingIndex;
            // Only another RoutingIndex has a tree to copy from; any other implementation gives
            // false.
            if (other == null)
                return false;
            other.CheckLoaded();
            bool result = _tree.ImportRoutingHierarchy(other._tree);
            // Saved only when the tree reports that the import succeeded.
            if (result)
                Save();
            return result;
        }

        #endregion
    }
}
