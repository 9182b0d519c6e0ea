/*
 * Builds, stores and queries a two-way mapping between the geo objects of some layers and the road
 * edges of a routing index they are bound to. Create either snaps each live object's centroid onto
 * the road network or takes ready-made bindings, fills two temporary B-trees, and passes them to
 * the edge-to-object and object-to-edge index blocks. The member's settings (routing index key,
 * distributed flag, block offsets, layer keys) live in an XML block that LoadExtendedData reads on
 * first access, and every query takes a read lock inside a transaction before it touches the
 * blocks. Static helpers sum or list column values of the objects bound to one edge, and the index
 * deletes itself from the project when one of its referenced layers is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Compatibility;


namespace SymeLor.GeoMarketing.Backend
{
    public class RouteCouplingIndex : ProjectMember, IRouteCouplingIndex
    {
        /// <summary>
        /// Block codes given to the two index blocks when they are constructed, 1 for
        /// edge-to-object and 2 for object-to-edge; they are used nowhere else here.
        /// </summary>
        private const int BLOCKCODE_EDGETOOBJECT = 1;
        private const int BLOCKCODE_OBJECTTOEDGE = 2;

        /// <summary>
        /// True routes this index's bindings to GetDistributedPotentialValues (summed per edge),
        /// false to GetPointPotentialValues (one entry per object); each helper skips indices of
        /// the other kind.
        /// </summary>
        private bool _distributedValues;
        /// <summary>
        /// Holds many objects per edge, each with its fraction along the edge; stays null when the
        /// XML has no "edgeToObject" block, and the getters check for that.
        /// </summary>
        private EdgeToObjectIndex _edgeToObjectIndex;
        /// <summary>
        /// Holds exactly one edge binding per extended object index.
        /// </summary>
        private ObjectToEdgeUniqueIndex _objectToEdgeIndex;
        /// <summary>
        /// Project key of the routing index, turned into an object lazily by ConnectToRoutingIndex.
        /// </summary>
        private string _routingIndexKey;
        /// <summary>
        /// Referenced layers in stored order; DuplicateTo can leave null entries where a layer is
        /// missing in the target project, so the loops over it check for null.
        /// </summary>
        private ILayer[] _refLayers;
        /// <summary>
        /// Rebuilt from _refLayers whenever they are set, keyed by the integer form of each layer
        /// key; if two keys give the same integer, the later layer wins.
        /// </summary>
        private Dictionary<int, ILayer> _refLayerLookup = new Dictionary<int, ILayer>();
        /// <summary>
        /// Cached routing index, replaced whenever it is null or has been disposed.
        /// </summary>
        private IRoutingIndex _routingIndex;

        #region Construction and basic building block management

        /// <summary>
        /// Used for members loaded from the project file: only the data offset is recorded here,
        /// and the XML block is parsed later by LoadExtendedData.
        /// </summary>
        public RouteCouplingIndex(Project p, string key, string name, ProjectFolder folder, long dataOffset)
                : base(p, key, name, folder, dataOffset, true)
        {
        }

        public override ProjectResourceType MemberType
        {
            get { return ProjectResourceType.RouteCouplingIndex; }
        }

        /// <summary>
        /// Parses the XML block at most once. The cached flag is checked again inside the lock on
        /// this instance so two threads that both saw it false do not both parse and replace the
        /// state.
        /// </summary>
        void LoadExtendedData()
        {
            ThreadSync.Enter(this);
            try
            {
                if (_extendedDataCached) return;

                XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
                InitFromXml(xmlDoc);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }


        /// <summary>
        /// Replaces all extended state from the given XML. Both index blocks are reset to null
        /// first, so a block type missing from the XML leaves that index null instead of a stale
        /// one, and the cached flag is set only at the end.
        /// </summary>
        void InitFromXml(XmlDocument xmlDoc)
        {
            XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("/routeCouplingIndex");

            _routingIndexKey = XmlTools.GetStringAttribute(root, "routingIndexId", "");
            _distributedValues = XmlTools.ParseBooleanAttribute(root, "distributedValues", false);
            _edgeToObjectIndex = null;
            _objectToEdgeIndex = null;

            // Unknown "type" values are ignored, and a later dataBlock of the same type replaces
            // an earlier one; offsets are stored as hex strings.
            foreach (XmlElement dataBlock in root.SelectNodes("dataBlock"))
            {
                switch (dataBlock.GetAttribute("type"))
                {
                    case "edgeToObject":
                        _edgeToObjectIndex = new EdgeToObjectIndex(this, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), BLOCKCODE_EDGETOOBJECT);
                        break;
                    case "objectToEdge":
                        _objectToEdgeIndex = new ObjectToEdgeUniqueIndex(this, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), BLOCKCODE_OBJECTTOEDGE);
                        break;
                }
            }

            List<ILayer> refLayers = new List<ILayer>();
            foreach (XmlElement layerRefElm in root.SelectNodes("layerRef"))
            {
                // A layerRef whose id the project cannot find is dropped, so _refLayers can be
                // shorter than the stored list and the next save writes only the layers that were
                // found.
                ILayer lyr = _project.GetLayer(XmlTools.GetStringAttribute(layerRefElm, "layerId", ""));
                if (lyr != null) refLayers.Add(lyr);
            }
            _refLayers = refLayers.ToArray();

            _refLayerLookup.Clear();
            foreach (ILayer lyr in _refLayers)
            {
                int lyrId = Tools.GetIntKey(lyr.Key);
                _refLayerLookup[lyrId] = lyr;
            }

            // Subscribes to member changes so that removing any referenced layer deletes this
            // index (see Handle_LayerRemoved).
            EventHub.Register(Handle_LayerRemoved, EventHub.EventType.MembersChanged);
            _extendedDataCached = true;
        }

        /// <summary>
        /// Looks the key up only when no live routing index is cached; the field becomes null when
        /// the key does not name a RoutingIndex.
        /// </summary>
        private void ConnectToRoutingIndex()
        {
            if (_routingIndex != null && !_routingIndex.Disposed)
                return;

            _routingIndex = _project[_routingIndexKey] as RoutingIndex;
        }
        #endregion


        #region IProjectMember Members

        protected internal override void Dispose(bool clearUndoStack)
        {
            if (_disposed) return;

            // Removes every EventHub subscription of this listener before the base dispose, so
            // Handle_LayerRemoved is no longer called afterwards.
            EventHub.DeregisterAllForListener(this);
            base.Dispose(clearUndoStack);
        }

        #endregion


        #region IRouteCouplingIndex Members


        /// <summary>
        /// Returns the binding for one extended object index (layer key integer in the high 32
        /// bits, row in the low 32 bits), or null when there is no object-to-edge block or no entry
        /// for it.
        /// </summary>
        public ObjectEdgeBinding? GetObjectBinding(long objectId)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction();
            try
            {
                base.ReadLock(ta);
                if (!_extendedDataCached) LoadExtendedData();
                if(_objectToEdgeIndex == null)
                    return null;
                return _objectToEdgeIndex.GetValue(objectId);
            }
            catch
            {
                // On failure the transaction is rolled back and the exception rethrown; the
                // finally block still calls CommitTransaction afterwards, on both paths.
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// As an iterator, nothing here runs until enumeration starts: the disposed check,
        /// transaction and read lock begin on the first MoveNext, and the commit runs when
        /// enumeration ends or the enumerator is disposed. Yields nothing when there is no
        /// edge-to-object block.
        /// </summary>
        public IEnumerable<ObjectEdgeBinding> GetEdgeBindings(long edgeId)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction();
            try
            {
                base.ReadLock(ta);
                if (!_extendedDataCached) LoadExtendedData();
                if (_edgeToObjectIndex == null)
                    yield break;

                foreach (ObjectEdgeBinding oeb in _edgeToObjectIndex.GetValues(edgeId))
                    yield return oeb;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Loads the extended data first so the routing index key is known, then resolves it; the
        /// result can be null if the key no longer names a RoutingIndex.
        /// </summary>
        public IRoutingIndex RoutingIndex
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = StartAndGetTransaction();
                try
                {
                    base.ReadLock(ta);
                    if (!_extendedDataCached) LoadExtendedData();
                    ConnectToRoutingIndex();
                    return _routingIndex;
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
        }

        /// <summary>
        /// Returns a new array each call. A disposed layer is swapped for the member the project
        /// now holds under the same key, or left out if there is none, so the result may hold fewer
        /// layers than are stored.
        /// </summary>
        public ILayer[] Layers
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = StartAndGetTransaction();
                try
                {
                    base.ReadLock(ta);
                    if (!_extendedDataCached) LoadExtendedData();

                    List<ILayer> layers = new List<ILayer>();
                    foreach (ILayer l in _refLayers)
                    {
                        Layer refLayer = (Layer)l;
                        if (refLayer != null)
                        {
                            if (refLayer.Disposed)
                            {
                                Layer newRefLayer = refLayer.Project[refLayer.Key] as Layer;
                                if (newRefLayer != null) layers.Add(newRefLayer);
                            }
                            else
                            {
                                layers.Add(refLayer);
                            }
                        }
                    }
                    return layers.ToArray();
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
        }
        #endregion


        #region Reading and writing

        /// <summary>
        /// Raises the project's minimum version first, then CreateXml(true) writes both index
        /// blocks before the XML block itself; SaveXmlBlock may move the block, so its returned
        /// offset is kept and the table of contents is saved last to record it.
        /// </summary>
        public override void Save()
        {
            ushort minimumVersion = GetMinimumVersion(false);
            _project.ForceMinimumVersion(minimumVersion);
            _project.ReactToSave();

            XmlDocument xmlDoc = CreateXml(true);
            _dataOffset = _project.SaveXmlBlock(xmlDoc, _dataOffset, _key);

            _dirty = false;
            _project.SaveTOC();
        }

        /// <summary>
        /// Writes the key, then the XML text built without saving blocks, then the metadata state;
        /// Recover starts reading at the XML string, so the key must already have been read when
        /// Recover is called.
        /// </summary>
        public override void SaveRecoveryInformation(BinaryWriter bw)
        {
            bw.Write(this.Key);
            XmlDocument xmlDoc = CreateXml(false);
            bw.Write(xmlDoc.OuterXml);

            _metadata.WriteState(bw);
        }

        public override void Recover(BinaryReader br)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(br.ReadString());
            // Parsing rebuilds the index block objects from the offsets in the recovered XML and
            // registers the layer handler again.
            InitFromXml(xmlDoc);

            _metadata.ReadState(br);

            // Marking the data cached stops LoadExtendedData from overwriting the recovered state
            // with the file copy, and the dirty flag marks it as changed.
            _extendedDataCached = true;
            _dirty = true;
        }

        /// <summary>
        /// With saveBlocks true each existing index block is saved before the XML is built; the XML
        /// records the routing index key, the distributed flag, one dataBlock per existing index
        /// and one layerRef per non-null layer.
        /// </summary>
        XmlDocument CreateXml(bool saveBlocks)
        {
            if (saveBlocks)
            {
                if (_edgeToObjectIndex != null) _project.Save(_edgeToObjectIndex.DataOffset, _key);
                if (_objectToEdgeIndex != null) _project.Save(_objectToEdgeIndex.DataOffset, _key);
            }

            XmlDocument xmlDoc = new XmlDocument();

            XmlElement root = xmlDoc.CreateElement("routeCouplingIndex");
            xmlDoc.AppendChild(root);

            root.SetAttribute("routingIndexId", _routingIndexKey);
            root.SetAttribute("distributedValues", XmlTools.Format(_distributedValues));

            if (_edgeToObjectIndex != null)
                root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "edgeToObject", _edgeToObjectIndex.DataOffset));

            if (_objectToEdgeIndex != null)
                root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "objectToEdge", _objectToEdgeIndex.DataOffset));

            foreach (ILayer l in _refLayers)
            {
                if (l == null) continue;
                XmlElement layerRefElm = xmlDoc.CreateElement("layerRef");
                root.AppendChild(layerRefElm);
                layerRefElm.SetAttribute("layerId", l.Key);
            }

            return xmlDoc;
        }

        #endregion


        #region Constructing

        /// <summary>
        /// Constructor for newly built or duplicated members: no folder and offset -1, since no XML
        /// block exists yet. The layer array is cloned so the caller's later changes to it do not
        /// reach this member; null entries stay in _refLayers but are skipped in the lookup.
        /// </summary>
        private RouteCouplingIndex(Project p, string name, string key, string routingIndexKey, ILayer[] layers)
            : base(p, key, name, null, -1, true)
        {
            _routingIndex = null;
            _routingIndexKey = routingIndexKey;
            _refLayers = (ILayer[])layers.Clone();

            _refLayerLookup.Clear();
            foreach (ILayer lyr in _refLayers)
            {
                if (lyr == null) continue;
                int lyrId = Tools.GetIntKey(lyr.Key);
                _refLayerLookup[lyrId] = lyr;
            }

            EventHub.Register(Handle_LayerRemoved, EventHub.EventType.MembersChanged);
        }

        /// <summary>
        /// Builds a new index by snapping every object that is neither deleted nor grouped onto the
        /// nearest road edge of the routing index. Preconditions: layers is non-empty and holds
        /// Layer objects, and routingIndex is a RoutingIndex; the first layer's transaction covers
        /// the whole build. An object that no search radius snaps gets no binding at all.
        /// </summary>
        public static RouteCouplingIndex Create(string name, IRoutingIndex routingIndex, ILayer[] layers, bool distributedValues)
        {
            Transaction ta = ((Layer)layers[0]).StartAndGetTransaction();
            try
            {
                ta.DisableRollback();

                RoutingIndex edik = (RoutingIndex)routingIndex;

                // The temporary B-trees are disposed when this using block ends, which is after
                // BuildNew has read their contents into the persistent blocks.
                using (CachedBTree<EdgeToObjectIndex.KeyStruct, float> bTreeEdgeToObject = new CachedBTree<EdgeToObjectIndex.KeyStruct, float>(Backend.CacheManager, false))
                using (CachedBTree<long, ObjectToEdgeUniqueIndex.ValueStruct> bTreeObjectToEdge = new CachedBTree<long, ObjectToEdgeUniqueIndex.ValueStruct>(Backend.CacheManager, false))
                {
                    foreach (ILayer layer in layers)
                    {
                        Layer l = (Layer)layer;
                        // Makes sure the layer's data is loaded before its rows, centroids and
                        // deletion flags are read.
                        l.LoadNow();

                        int lId = Tools.GetIntKey(l.Key);
                        // The layer key's integer goes in the high 32 bits. For example, layer
                        // integer 7 and row 3 give 0x700000003; the (uint) cast below keeps the
                        // row from spreading a sign into the high half.
                        long idPrefix = ((long)lId) << 32;

                        // The progress range covers all physical rows, deleted ones included;
                        // skipped rows simply fire no step.
                        Progress progress = new Progress("Progress_RebuildingIndices", 0, l.PhysicalObjectCount_Impl);
                        EventProgressParam prog = ((IProgress)edik.Project.Backend).CreateProgress(progress);
                        prog.FireStart();
                        try
                        {
                            for (int i = 0; i < l.PhysicalObjectCount_Impl; i++)
                            {
                                if (l.IsDeletedOrGrouped_Impl(i))
                                    continue;
                                prog.FireStep(i);

                                //find nearest edge and position along it
                                Point centroid = l.GetGeoObjectCentroid_Unsorted_Impl(i);
                                // Search radius starts small and doubles each time no road is
                                // found, so an object far from any road still gets the nearest
                                // edge but each miss costs one more snap attempt. The loop ends
                                // when the radius can grow no further; an object that is still
                                // unsnapped then gets no binding.
                                float searchRadius = .02f;
                                RoutingIndex.RoadSnap? roadSnap = null;
                                while (roadSnap == null && !float.IsInfinity(searchRadius))
                                {
                                    // SnapOnRoad_Impl takes the radius by ref and may change it
                                    // before it is doubled here, so the sequence is not always
                                    // 0.02, 0.04, 0.08 and so on.
                                    roadSnap = edik.SnapOnRoad_Impl(centroid, ref searchRadius);
                                    searchRadius *= 2;
                                }
                                if (roadSnap == null)
                                    continue;

                                //store lookup data
                                long extendedObjectIndex = idPrefix | (uint)i;
                                // The key pairs the edge's extended index with the object's, so
                                // one edge can hold many objects; the stored value is the fraction
                                // along the edge.
                                bTreeEdgeToObject.Insert(new EdgeToObjectIndex.KeyStruct(roadSnap.Value.Edge.ExtendedObjectIndex, extendedObjectIndex), roadSnap.Value.PercentAlongEdge);
                                // The object-to-edge entry also records the edge's start point,
                                // which is handed back as StartPoint in an ObjectEdgeBinding.
                                bTreeObjectToEdge.Insert(extendedObjectIndex, new ObjectToEdgeUniqueIndex.ValueStruct(roadSnap.Value.Edge.ExtendedObjectIndex, roadSnap.Value.Edge.StartPoint.GeoPosition, roadSnap.Value.PercentAlongEdge));
                            }
                        }
                        finally
                        {
                            prog.FireReset();
                        }
                    }

                    // The new member belongs to the first layer's project, gets a fresh resource
                    // key there, and stores the routing index by its global key in that project.
                    Project p = layers[0].Project as Project;
                    RouteCouplingIndex uxoni = new RouteCouplingIndex(
                        p,
                        name,
                        Tools.CreateResourceKey(ProjectResourceType.RouteCouplingIndex, p.CreateMemberKey()),
                        routingIndex.GetGlobalKey(p),
                        layers);
                    uxoni._distributedValues = distributedValues;

                    // Offset -1 marks a block not yet allocated; BuildNew fills it from the B-tree
                    // inside the same transaction.
                    uxoni._edgeToObjectIndex = new EdgeToObjectIndex(uxoni, -1, BLOCKCODE_EDGETOOBJECT);
                    uxoni._edgeToObjectIndex.BuildNew(new BTreeCollection<EdgeToObjectIndex.KeyStruct, float>(bTreeEdgeToObject), ta);

                    uxoni._objectToEdgeIndex = new ObjectToEdgeUniqueIndex(uxoni, -1, BLOCKCODE_OBJECTTOEDGE);
                    uxoni._objectToEdgeIndex.BuildNew(new BTreeCollection<long, ObjectToEdgeUniqueIndex.ValueStruct>(bTreeObjectToEdge), ta);

                    // There is no XML block to load yet, so the data is marked cached to keep
                    // LoadExtendedData from reading offset -1.
                    uxoni._extendedDataCached = true;
                    return uxoni;
                }
            }
            catch
            {
                // Rollback and commit go through the first layer, matching the transaction started
                // on it above.
                layers[0].RollbackTransaction();
                throw;
            }
            finally
            {
                layers[0].CommitTransaction();
            }
        }

        /// <summary>
        /// Builds a new index from ready-made bindings without snapping; layers supply only the
        /// project, the transaction and the stored layer list. The aggregation helpers read the
        /// high 32 bits of each ObjectId as a layer integer, so bindings with other ids find no
        /// layer there.
        /// </summary>
        public static RouteCouplingIndex Create(string name, IRoutingIndex routingIndex, ILayer[] layers, bool distributedValues, IEnumerable<ObjectEdgeBinding> bindings)
        {
            Transaction ta = ((Layer)layers[0]).StartAndGetTransaction();
            try
            {
                ta.DisableRollback();

                RoutingIndex edik = (RoutingIndex)routingIndex;

                using (CachedBTree<EdgeToObjectIndex.KeyStruct, float> bTreeEdgeToObject = new CachedBTree<EdgeToObjectIndex.KeyStruct, float>(Backend.CacheManager, false))
                using (CachedBTree<long, ObjectToEdgeUniqueIndex.ValueStruct> bTreeObjectToEdge = new CachedBTree<long, ObjectToEdgeUniqueIndex.ValueStruct>(Backend.CacheManager, false))
                {
                    foreach (ObjectEdgeBinding oeb in bindings)
                    {
                        bTreeEdgeToObject.Insert(new EdgeToObjectIndex.KeyStruct(oeb.EdgeId, oeb.ObjectId), oeb.Position);
                        bTreeObjectToEdge.Insert(oeb.ObjectId, new ObjectToEdgeUniqueIndex.ValueStruct(oeb.EdgeId, oeb.StartPoint, oeb.Position));
                    }

                    Project p = layers[0].Project as Project;
                    RouteCouplingIndex uxoni = new RouteCouplingIndex(
                        p,
                        name,
                        Tools.CreateResourceKey(ProjectResourceType.RouteCouplingIndex, p.CreateMemberKey()),
                        routingIndex.GetGlobalKey(p),
                        layers);
                    uxoni._distributedValues = distributedValues;

                    uxoni._edgeToObjectIndex = new EdgeToObjectIndex(uxoni, -1, BLOCKCODE_EDGETOOBJECT);
                    uxoni._edgeToObjectIndex.BuildNew(new BTreeCollection<EdgeToObjectIndex.KeyStruct, float>(bTreeEdgeToObject), ta);

                    uxoni._objectToEdgeIndex = new ObjectToEdgeUniqueIndex(uxoni, -1, BLOCKCODE_OBJECTTOEDGE);
                    uxoni._objectToEdgeIndex.BuildNew(new BTreeCollection<long, ObjectToEdgeUniqueIndex.ValueStruct>(bTreeObjectToEdge), ta);

                    uxoni._extendedDataCached = true;
                    return uxoni;
                }
            }
            catch
            {
                layers[0].RollbackTransaction();
                throw;
            }
            finally
            {
                layers[0].CommitTransaction();
            }
        }

        /// <summary>
        /// Read-only ICollection view of a CachedBTree that BuildNew consumes: only Count,
        /// IsReadOnly and enumeration work, and every other member throws NotSupportedException.
        /// </summary>
        class BTreeCollection<K, V> : ICollection<KeyValuePair<K, V>> where K : struct, IComparable<K>, IEquatable<K> where V : struct, IEquatable<V>
        {
            CachedBTree<K, V> _bTree;

            public BTreeCollection(CachedBTree<K, V> bTree)
            {
                _bTree = bTree;
            }

            #region ICollection<KeyValuePair<K,V>> Members

            public void Add(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get { return _bTree.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<KeyValuePair<K,V>> Members

            /// <summary>
            /// Walks the tree in its order from First via Next until an address whose first
            /// component is negative, which marks the end; an empty tree yields nothing.
            /// </summary>
            public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
            {
                PairOf<int> currentAddress = _bTree.First();
                while (currentAddress[0] >= 0)
                {
                    yield return _bTree.Get(currentAddress);
                    currentAddress = _bTree.Next(currentAddress);
                }
            }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// Same walk for the non-generic interface, yielding each pair boxed as an object.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                PairOf<int> currentAddress = _bTree.First();
                while (currentAddress[0] >= 0)
                {
                    yield return _bTree.Get(currentAddress);
                    currentAddress = _bTree.Next(currentAddress);
                }
            }

            #endregion
        }
        #endregion


        #region Revert

        /// <summary>
        /// This member has no state to revert, so the call does nothing.
        /// </summary>
        public override void Revert()
        {
        }

        #endregion


        #region Deleting

        /// <summary>
        /// Loads the extended data first so both block objects exist to be destroyed. Then it
        /// clears metadata, destroys both index blocks, optionally clears the undo stack, frees the
        /// XML block and resets the offset to -1 before disposing.
        /// </summary>
        internal override void DeleteData(bool clearUndoStack)
        {
            if (_disposed)
                return;

            if (!_extendedDataCached) LoadExtendedData();
            _project.ClearMetadata(_key);
            _edgeToObjectIndex.Destroy();
            _objectToEdgeIndex.Destroy();
            if (clearUndoStack) ClearUndoStack();
            _project.DeallocateBlock(_dataOffset);
            _dataOffset = -1;
            _extendedDataCached = false;
            Dispose(clearUndoStack);
            // Set after Dispose so the guard above stops a second call from freeing the
            // blocks twice.
            _disposed = true;
        }
        #endregion


        #region IMementoizer Members

        /// <summary>
        /// Undo snapshots are not offered for this member; the call always throws.
        /// </summary>
        public override IMemento CreateMemento()
        {
            throw new NotSupportedException();
        }

        #endregion


        #region IMementoExecutor<IMemento,Transaction> Members

        /// <summary>
        /// Restoring an undo snapshot is not offered here; the call always throws.
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Block base offsets cannot be queried through this member; the call always throws.
        /// </summary>
        public override long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        #endregion


        #region Event handling

        /// <summary>
        /// Undo stack changes raise no event for this member.
        /// </summary>
        protected override void FireUndoStackChanged()
        {
        }

        /// <summary>
        /// Changes to this member fire no events.
        /// </summary>
        public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
        }

        #endregion


        #region Load on demand

        /// <summary>
        /// Forces the XML block to load now rather than on first access; a second call returns at
        /// once once the data is cached.
        /// </summary>
        public override void LoadNow()
        {
            LoadExtendedData();
        }

        #endregion


        #region Version management

        /// <summary>
        /// Returns the same fixed value for export and for normal saves; Save and DuplicateTo raise
        /// the target project's minimum version to it.
        /// </summary>
        public override ushort GetMinimumVersion(bool forExport)
        {
            return 3072;
        }
        #endregion


        #region Duplication support

        /// <summary>
        /// Copies this index into another project under the same key and name. Layers are looked up
        /// there by key, leaving null where one is missing, while the routing index key is copied
        /// unchanged; both blocks are duplicated, then the member is added and saved at once.
        /// </summary>
        internal void DuplicateTo(Project newProject)
        {
            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached) LoadExtendedData();
                newProject.ForceMinimumVersion(this.GetMinimumVersion(false));

                ILayer[] refLayers = new ILayer[_refLayers.Length];
                for (int i = 0; i < _refLayers.Length; i++)
                {
                    if (_refLayers[i] != null)
                        refLayers[i] = newProject.GetLayer(_refLayers[i].Key);
                }

                RouteCouplingIndex uxoni = new RouteCouplingIndex(
                    newProject,
                    _name,
                    _key,
                    _routingIndexKey,
                    refLayers);
                uxoni._distributedValues = _distributedValues;

                uxoni._edgeToObjectIndex = _edgeToObjectIndex.DuplicateTo(uxoni);

                uxoni._objectToEdgeIndex = _objectToEdgeIndex.DuplicateTo(uxoni);

                newProject.AddMember(uxoni);
                uxoni._extendedDataCached = true;
                uxoni.Save();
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


        #region Supporting method for the socio demographic aggregation

        /// <summary>
        /// For the edge with the given extended index, sums each named column over all objects
        /// bound to it in every distributed coupling index that uses this routing index.
        /// potentialValues must be as long as columnNames and is zeroed first. potentialColumns is
        /// a caller-owned cache of resolved columns per (index position, layer), with null for
        /// layers that resolved nothing, so each pair is looked up only once.
        /// </summary>
        internal static void GetDistributedPotentialValues(
                RouteCouplingIndex[] couplingIndices,
                IRoutingIndex routingIndex, long extObjId,
                string[] columnNames,
                Dictionary<long, Column[]> potentialColumns,
                double[] potentialValues)
        {
            for (int i = 0; i < potentialValues.Length; i++)
                potentialValues[i] = 0;

            for (int rciIdx = 0; rciIdx < couplingIndices.Length; rciIdx++)
            {
                RouteCouplingIndex rci = couplingIndices[rciIdx];
                // Matching is by reference to the routing index object, and reading
                // rci.RoutingIndex opens its own transaction on that coupling index.
                if (rci.RoutingIndex == routingIndex && rci._distributedValues)
                {
                    foreach (ObjectEdgeBinding oeb in rci.GetEdgeBindings(extObjId))
                    {
                        unchecked
                        {
                            // Example: ObjectId 0x500000011 gives layer integer 5 and row 17, and
                            // with coupling index position 2 the cache key is 0x200000005.
                            int locId = (int)(oeb.ObjectId >> 32);
                            long key = (((long)rciIdx) << 32) | locId;
                            int locIdx = (int)oeb.ObjectId;

                            if (!potentialColumns.ContainsKey(key))
                            {
                                Layer loc = rci.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, locId)) as Layer;
                                if (loc == null)
                                {
                                    potentialColumns[key] = null;
                                }
                                else
                                {
                                    // The column array is cached when at least one name matches;
                                    // names that match nothing leave null slots that the summing
                                    // loop skips. If no name matches, or columnNames is empty,
                                    // null is cached. Names compare case-sensitively and the first
                                    // matching column wins.
                                    bool gotAllColumns = false;
                                    Column[] pCols = new Column[columnNames.Length];
                                    for (int i = 0; i < columnNames.Length; i++)
                                    {
                                        foreach (Column c in loc.Columns)
                                        {
                                            if (c.Name.Equals(columnNames[i]))
                                            {
                                                gotAllColumns = true;
                                                pCols[i] = c;
                                                break;
                                            }
                                        }
                                    }
                                    if (gotAllColumns)
                                        potentialColumns[key] = pCols;
                                    else
                                        potentialColumns[key] = null;
                                }
                            }
                            Column[] containingLocationColumns = potentialColumns[key];
                            if (containingLocationColumns != null)
                            {
                                for (int i = 0; i < containingLocationColumns.Length; i++)
                                {
                                    if (containingLocationColumns[i] != null)
                                    {
                                        // A cell is added when its column is not nullable or the
                                        // row is not null there, so null cells add nothing; the
                                        // decimal value is converted to double.
                                        if (!containingLocationColumns[i].IsNullable_Impl || !containingLocationColumns[i].IsNull_Impl(locIdx))
                                        {
                                            potentialValues[i] += (double)containingLocationColumns[i].GetValueAsDecimal(locIdx);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Lists one PointPotential per object bound to the given edge, taken only from
        /// non-distributed coupling indices that use this routing index. The list is cleared first,
        /// and objects whose layer resolved no columns are left out. The column cache works as in
        /// GetDistributedPotentialValues.
        /// </summary>
        internal static void GetPointPotentialValues(
                RouteCouplingIndex[] couplingIndices,
                IRoutingIndex routingIndex, long extObjId,
                string[] columnNames,
                Dictionary<long, Column[]> potentialColumns,
                List<PointPotential> potentialValues)
        {
            potentialValues.Clear();
            for (int rciIdx = 0; rciIdx < couplingIndices.Length; rciIdx++)
            {
                RouteCouplingIndex rci = couplingIndices[rciIdx];
                if (rci.RoutingIndex == routingIndex && !rci._distributedValues)
                {
                    foreach (ObjectEdgeBinding oeb in rci.GetEdgeBindings(extObjId))
                    {
                        unchecked
                        {
                            int locId = (int)(oeb.ObjectId >> 32);
                            long key = (((long)rciIdx) << 32) | locId;
                            int locIdx = (int)oeb.ObjectId;

                            if (!potentialColumns.ContainsKey(key))
                            {
                                Layer loc = rci.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, locId)) as Layer;
                                if (loc == null)
                                {
                                    potentialColumns[key] = null;
                                }
                                else
                                {
                                    bool gotAllColumns = false;
                                    Column[] pCols = new Column[columnNames.Length];
                                    for (int i = 0; i < columnNames.Length; i++)
                                    {
                                        foreach (Column c in loc.Columns)
                                        {
                                            if (c.Name.Equals(columnNames[i]))
                                            {
                                                gotAllColumns = true;
                                                pCols[i] = c;
                                                break;
                                            }
                                        }
                                    }
                                    if (gotAllColumns)
                                        potentialColumns[key] = pCols;
                                    else
                                        potentialColumns[key] = null;
                                }
                            }
                            Column[] containingLocationColumns = potentialColumns[key];
                            if (containingLocationColumns != null)
                            {
                                // Each binding gets its own array because the struct keeps a
                                // reference to it; unmatched columns and null cells stay 0.
                                double[] containingLocationValues = new double[columnNames.Length];
                                for (int i = 0; i < containingLocationColumns.Length; i++)
                                {
                                    if (containingLocationColumns[i] != null)
                                    {
                                        if (!containingLocationColumns[i].IsNullable_Impl || !containingLocationColumns[i].IsNull_Impl(locIdx))
                                        {
                                            containingLocationValues[i] = (double)containingLocationColumns[i].GetValueAsDecimal(locIdx);
                                        }
                                    }
                                }

                                PointPotential pp;
                                pp.EdgeFraction = oeb.Position;
                                pp.ExtendedObjectIndex = oeb.ObjectId;
                                pp.RciIndex = rciIdx;
                                pp.Potentials = containingLocationValues;
                                potentialValues.Add(pp);
                            }
                        }
                    }
                }
            }


        }


        /// <summary>
        /// One object bound to an edge: its fraction along the edge, its column values in
        /// columnNames order, its coupling index position in the array passed in, and its extended
        /// object index.
        /// </summary>
        internal struct PointPotential
        {
            public float EdgeFraction;
            public double[] Potentials;
            public int RciIndex;
            public long ExtendedObjectIndex;
        }
        #endregion


        #region Layer integrity

        /// <summary>
        /// Acts only on post events raised by this index's own project for MembersChanged. If any
        /// argument equals the key of a referenced layer, this index deletes itself from the
        /// project and returns at once, since it is then disposed.
        /// </summary>
        void Handle_LayerRemoved(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!postEvent)
                return;

            // With no referenced layers there is nothing to watch, and events from other senders
            // are ignored.
            if (_refLayers == null || _refLayers.Length == 0 || !ReferenceEquals(sender, Project))
                return;

            if (type == EventHub.EventType.MembersChanged)
            {
                foreach (object arg in args)
                    for (int i = 0; i < _refLayers.Length; ++i)
                    {
                        if (_refLayers[i] != null && _refLayers[i].Key.Equals((string)arg))
                        {
                            Project.DeleteMember(_key);
                            return;
                        }
                    }
            }
        }
        #endregion
    }
}
