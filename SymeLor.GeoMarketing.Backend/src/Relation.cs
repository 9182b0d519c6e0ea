using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend.Formulas;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Implements IRelation, which provides a binary relation between two Layers
    /// of a project. The data transported via relations may be of very different
    /// kinds, e.g. line items, filter information or quality scores. Relations
    /// are fundamental to implement object selection and to concert various kinds
    /// of data. Depending on the actual kind, relations carry different
    /// functionality, e.g. hierarchical relations implement the Component-Container
    /// metaphor, providing functions such as automatic aggregation of descendant
    /// data for a container object and allowing to find all descendants of a given
    /// container object.
    /// </summary>
    public class Relation : ProjectMember, IRelation
    {
        #region Private attributes ===(plain)=======================================

        //LayerKeys / Layers
        private string _fromLayerKey;
        private string _toLayerKey;
        private Layer _fromLayer;
        private Layer _toLayer;

        //Actual implementation delegate
        private RelationImplementation _implementation;

        //Cache blocks
        private RelationCacheTree _fromToCache;
        private RelationCacheTree _toFromCache;

        //Flag indicating whether file-persistent cache is invalid and must be re-generated
        private bool _cacheInvalid;

        //Flag indicating whether relation is sticky
        private bool _sticky;

        #endregion

        #region Private attributes ===(dictionary)==================================

        //Per-layer dirty-flags to catch cache invalidation events
        [Flags]
        private enum LayerState
        {
            Synchronized = 0x00,
            Dirty = 0x01,
            UnsyncedSaved = 0x02
        }
        private Dictionary<Layer, LayerState> _layerStates = new Dictionary<Layer, LayerState>();

        #endregion

        #region Constructing ========================================================

        /// <summary>
        /// Private Constructor creating a temporary relation.
        /// </summary>
        /// <param name="type">Relation type</param>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="name">Relation name</param>
        /// <param name="fromLayer">Source layer</param>
        /// <param name="toLayer">Destination layer</param>
        private Relation(RelationType type, Project ownerProject, string name, Layer fromLayer, Layer toLayer)
            : base(ownerProject, Tools.CreateResourceKey(ProjectResourceType.Relation, ownerProject.CreateMemberKey()), name, null, -1L, true)
        {
            //Set layer keys / layer references
            _fromLayer = fromLayer;
            _fromLayerKey = fromLayer.GetGlobalKey(_project);
            _toLayer = toLayer;
            _toLayerKey = toLayer.GetGlobalKey(_project);

            //Set metadata
            _extendedDataCached = true;
            _name = name;
            _dirty = true;
            _fromToCache = null;
            _toFromCache = null;
            _sticky = false;

            //Register for changedbuffer-invalidate events
            EventHub.Register(new EventHub.Listener(HandleCacheReset), this, EventHub.EventType.RelationInvalidateCache);
        }

        /// <summary>
        /// Constructs delayed-load relation.
        /// </summary>
        /// <param name="project">Project to load from</param>
        /// <param name="key">Object key</param>
        /// <param name="name">Object name</param>
        /// <param name="offset">Storage offset - XML</param>
        public Relation(Project project, string key, string name, long offset)
            : base(project, key, name, null, offset, true)
        {
            _extendedDataCached = false;
            _dirty = false;
            _sticky = false;
            EventHub.Register(new EventHub.Listener(HandleCacheReset), this, EventHub.EventType.RelationInvalidateCache);
        }

        #endregion

        #region Properties ===(overriden)============================================

        public override ProjectResourceType MemberType
        {
            get { return ProjectResourceType.Relation; }
        }

        #endregion

        #region Factory methods =====================================================

        /// <summary>
        /// Creates a new hierarchical relation between two layers.
        /// Layers that are related in this way always have sizes that are multiples
        /// of each other in a hierarchical way. E.g. a ZIP-association is assumed
        /// to be hierarchical, while the relationship between markets and subsidiary
        /// areas is not, because e.g. a strait of different outlines can be defined
        /// for each market.
        /// </summary>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="ownerLayer">Containing layer (e.g MIC)</param>
        /// <param name="memberLayer">Contained layer (e.g. ZIP)</param>
        /// <param name="name">Relation name</param>
        /// <returns>New relation object</returns>
        internal static Relation CreateHierarchyRelation(Project ownerProject, Layer ownerLayer, Layer memberLayer, string name)
        {
            //Check preconditions
            if (ownerLayer.BaseLayer != memberLayer.BaseLayer)
                throw new ArgumentException();
            // A relation from a layer to itself is rejected; both layers must also share a base
            // layer.
            if (ownerLayer == memberLayer)
                throw new ArgumentException();

            //Reverse the relation if the 'owner' layer has a larger aggregation level than the table it is related to
            if (ownerLayer.AggregationLevel < memberLayer.AggregationLevel)
                return CreateHierarchyRelation(ownerProject, memberLayer, ownerLayer, name);

            //Create relation object
            Relation result = new Relation(RelationType.Hierarchy, ownerProject, name, ownerLayer, memberLayer);
            result._implementation = new HierarchyRelationImplementation(result);
            result.Save();
            return result;
        }

        /// <summary>
        /// Creates a new GeoPosition relation between two layers.
        /// A GeoPosition relation is created on the basis of geographical position
        /// value. An object A is related to an object B if the position of A
        /// falls within the polygon / area of B. The relationship is based on
        /// objects i.e. A might be related to B although B's shape is represented
        /// in a more detailed layer (i.e. the representation of A and B do not
        /// collide).
        /// </summary>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="containingLayer">Containing layer (e.g. MIC)</param>
        /// <param name="containedLayer">Contained layer (e.g. Household)</param>
        /// <param name="name">Relation name</param>
        /// <returns>New relation object</returns>
        internal static Relation CreateGeoRelation(Project ownerProject, Layer containingLayer, Layer containedLayer, string name)
        {
            //Check preconditions
            if (containingLayer == containedLayer)
                throw new ArgumentException();

            //Create relation object
            Relation result = new Relation(RelationType.GeoPosition, ownerProject, name, containingLayer, containedLayer);
            result._implementation = new GeoPositionRelationImplementation(result);
            result.Save();
            return result;
        }

		/// <summary>
		/// Creates a new nearest-point relation between two layers.
		/// </summary>
		/// <param name="ownerProject">Owning project</param>
		/// <param name="fromLayer">Containing layer</param>
		/// <param name="toLayer">Contained layer</param>
		/// <param name="name">Relation name</param>
		/// <returns>New relation object</returns>
		internal static Relation CreateNearestPointRelation(Project ownerProject, Layer fromLayer, Layer toLayer, string name)
		{
			//Check preconditions
			if (fromLayer == toLayer)
				throw new ArgumentException();

			//Create relation object
			Relation result = new Relation(RelationType.NearestPoint, ownerProject, name, fromLayer, toLayer);
			result._implementation = new NearestPointRelationImplementation(result);
			result.Save();
			return result;
		}

        /// <summary>
        /// Creates a new column-value relation between two layers.
        /// A column value relation establishes a join predicate
        /// fromLayer.fromColumn = toLayer.toColumn where the respective Column
        /// objects must belong to the respective Layers in the parameter list.
        /// </summary>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="fromColumn">Source column</param>
        /// <param name="toColumn">Destination column</param>
        /// <param name="prefixAllowed">True iff a value from fromColumn may be a prefix of a value in toColumn</param>
        /// <param name="name">Relation name</param>
        /// <returns>Relation object</returns>
        internal static Relation CreateColumnRelation(Project ownerProject, Column fromColumn, Column toColumn, bool prefixAllowed, string name)
        {
            //Check preconditions
            if (fromColumn.Layer == toColumn.Layer)
                throw new ArgumentException();

            //Create relation object
            Relation result = new Relation(RelationType.Column, ownerProject, name, fromColumn.Layer, toColumn.Layer);
            result._implementation = new ColumnValueRelationImplementation(result, fromColumn.ColumnID, toColumn.ColumnID, prefixAllowed);
            result.Save();
            return result;
        }

        /// <summary>
        /// Creates a new custom relation between two layers.
        /// A custom relation consists of a list of pairs [source layer index,
        /// target layer index] for each relationship.
        /// </summary>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="fromLayer">Source layer</param>
        /// <param name="toLayer">Destination layer</param>
        /// <param name="name">Relation name</param>
        /// <returns>New relation object</returns>
        internal static Relation CreateCustomRelation(Project ownerProject, Layer fromLayer, Layer toLayer, string name)
        {
            //Check preconditions
            if (fromLayer == toLayer)
                throw new ArgumentException();

            //Create relation object
            Relation result = new Relation(RelationType.CustomRelation, ownerProject, name, fromLayer, toLayer);
            result._implementation = new CustomRelationImplementation(result);
            result.Save();
            return result;
        }

        /// <summary>
        /// Creates a new inferred relation consisting of relations, i.e. a relation A->C is inferred from
        /// relations A->B and B->C iff. the respective "connection rules" of A->B and B->C allow it to do so.
        /// The inferred relation copies all data from the underlying relations.
        /// </summary>
        /// <param name="ownerProject">Owning project</param>
        /// <param name="baseRelations">Base relations</param>
        /// <param name="name">Relation name</param>
        /// <returns>New relation object</returns>
        internal static Relation CreateInferredRelation(Project ownerProject, IRelation[] baseRelations, string name)
        {
            //Copy relation array
            Relation[] clonedArray = new Relation[baseRelations.Length];
            // Array.Copy throws if any base relation is not a Relation instance.
            Array.Copy(baseRelations, clonedArray, baseRelations.Length);

            //Create referencing relation implementation to obtain layers list
            RelationImplementation impl = new InferredRelationImplementation(null, clonedArray);
            ILayer[] references = impl.ReferencedLayers;

            //Create relation object
            Relation result = new Relation(RelationType.Inferred, ownerProject, name, references[0] as Layer, references[references.Length - 1] as Layer);

            //Plug in implementation
            result._implementation = impl;
            // The implementation is built before its relation exists, so its back-reference is set
            // here afterwards.
            impl._relation = result;

            //Save and return new relation
            result.Save();
            return result;
        }

        #endregion

        #region Persistence methods =================================================

        /// <summary>
        /// Load extended data from implementation XML entry
        /// </summary>
        private void LoadExtendedData()
        {
            ThreadSync.Enter(this);
            try
            {
                if (_extendedDataCached)
                    return;
                XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
                InitFromXml(xmlDoc, null);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Final part of the import procedure. Should be called by the BlockImport callback.
        /// </summary>
        /// <param name="keyRewriteTable">Key rewrite table</param>
        private void FinishImport(Dictionary<int, int> keyRewriteTable)
        {
            ThreadSync.Enter(this);
            try
            {
                if (_extendedDataCached)
                    return;
                XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
                InitFromXml(xmlDoc, keyRewriteTable);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Initializes this object from a storage XML implementation entry.
        /// </summary>
        /// <param name="xmlDoc">Storage XML implementation entry</param>
        /// <param name="keyRewriteTable">If not NULL, a keyRewriteTable object used to convert keys during an import operation.</param>
        private void InitFromXml(XmlDocument xmlDoc, Dictionary<int, int> keyRewriteTable)
        {
            XmlElement xeRelation = (XmlElement)xmlDoc.SelectSingleNode("/relation");
            _fromLayerKey = XmlTools.GetStringAttribute(xeRelation, "fromLayer", "");
            _toLayerKey = XmlTools.GetStringAttribute(xeRelation, "toLayer", "");

            //If a key rewrite table is available, rewrite layer keys
            if (keyRewriteTable != null)
            {
                // Only simple keys without '-' are rewritten; keys that contain '-' are left as
                // stored.
                if (!_fromLayerKey.Contains("-"))
                {
                    int intKey = Tools.GetIntKey(_fromLayerKey);
                    if (keyRewriteTable.ContainsKey(intKey))
                        _fromLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[intKey]);
                }
                if (!_toLayerKey.Contains("-"))
                {
                    int intKey = Tools.GetIntKey(_toLayerKey);
                    if (keyRewriteTable.ContainsKey(intKey))
                        _toLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[intKey]);
                }
            }

            // The layer fields are resolved after the key rewrite so that an import binds to the
            // new layer keys.
            _sticky = XmlTools.ParseBooleanAttribute(xeRelation, "sticky", false);
            _fromLayer = _project.GetLayer(_fromLayerKey) as Layer;
            _toLayer = _project.GetLayer(_toLayerKey) as Layer;
            _implementation = LoadImplementation(_project, xeRelation, keyRewriteTable);
            // An unknown or unreadable type leaves _extendedDataCached false and the caches unset,
            // so a later access will try to load again.
            if (_implementation == null)
                return;
            //All remaining attributes are handled by main storage-block routine.

            //Cache blocks
            long blockOffset = XmlTools.GetDataBlockOffset(xeRelation, "fromToCache");
            if (blockOffset >= 0)
            {
                // A non-negative offset means a cache block was stored; -1 is written by CreateXml
                // when there is none.
                _fromToCache = new RelationCacheTree(this, blockOffset, 1);
                _fromToCache.Reallocated += new RelationCacheTree.ReallocatedEvent(CacheReallocated);
            }
            else
                _fromToCache = null;

            blockOffset = XmlTools.GetDataBlockOffset(xeRelation, "toFromCache");
            if (blockOffset >= 0)
            {
                _toFromCache = new RelationCacheTree(this, blockOffset, 1);
                _toFromCache.Reallocated += new RelationCacheTree.ReallocatedEvent(CacheReallocated);
            }
            else
                _toFromCache = null;

            _extendedDataCached = true;
        }

        //Fires after the relation caches have been reallocated
        private void CacheReallocated(RelationCacheTree tree)
        {
            // A temporary relation has no stored XML block yet, so there are no offsets to update.
            if (_dataOffset < 0)
                return;

            //Update cache offsets in storage structure
            Dictionary<string, long> updates = new Dictionary<string, long>();
            if (_fromToCache != null)
                updates["/relation/dataBlock[@type=\"fromToCache\"]"] = _fromToCache.DataOffset;
            if (_toFromCache != null)
                updates["/relation/dataBlock[@type=\"toFromCache\"]"] = _toFromCache.DataOffset;
            _project.UpdateXmlOffsets(_dataOffset, _key, updates);
        }

        /// <summary>
        /// Loads the relation implementation from an element of a storage XML structure.
        /// </summary>
        /// <param name="project">Target project</param>
        /// <param name="element">XML element</param>
        /// <param name="keyRewriteTable">If not NULL, a keyRewriteTable object used to convert keys during an import operation. Applies to layer keys stored in Inferred relations only.</param>
        /// <returns>Relation implementation if successful, NULL otherwise</returns>
        private RelationImplementation LoadImplementation(Project project, XmlElement element, Dictionary<int, int> keyRewriteTable)
        {
            try
            {
                // Any exception thrown by an implementation constructor is turned into null, which
                // makes the relation invalid; it does not propagate.
                switch (XmlTools.ParseEnumAttribute<RelationType>(element, "type", (RelationType)(-1)))
                {
                    case RelationType.GeoPosition:
                        return new GeoPositionRelationImplementation(project, element, this);
                    case RelationType.Hierarchy:
                        return new HierarchyRelationImplementation(project, element, this);
                    case RelationType.Column:
                        return new ColumnValueRelationImplementation(project, element, this);
                    case RelationType.CustomRelation:
                        return new CustomRelationImplementation(project, element, this);
                    case RelationType.Inferred:
                        return new InferredRelationImplementation(project, element, this, keyRewriteTable);
                    case RelationType.NearestPoint:
						return new NearestPointRelationImplementation(project, element, this);
                    // Values with no matching case, including UNKNOWN, load no implementation.
                    default:
                        return null;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Creates an XML object that represents this object's data.
        /// </summary>
        /// <param name="saveBlocks">Whether inline data blocks should be saved inline</param>
        /// <param name="ignoreCache">Whether all offsets to extings caches should be omitted</param>
        /// <returns>XML representation</returns>
        private XmlDocument CreateXml(bool saveBlocks, bool ignoreCache)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xeRelation = xmlDoc.CreateElement("relation");
            xmlDoc.AppendChild(xeRelation);

            //Specific attributes      
            xeRelation.SetAttribute("type", Type.ToString());
            xeRelation.SetAttribute("fromLayer", _fromLayerKey);
            xeRelation.SetAttribute("toLayer", _toLayerKey);
            xeRelation.SetAttribute("sticky", XmlTools.Format(_sticky));

            //Cache blocks if any
            if (_fromToCache == null || ignoreCache) xeRelation.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "fromToCache", -1L));
            else xeRelation.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "fromToCache", _fromToCache.DataOffset));
            if (_toFromCache == null || ignoreCache) xeRelation.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "toFromCache", -1L));
            else xeRelation.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "toFromCache", _toFromCache.DataOffset));

            //Embed attributes created by concrete implementation
            _implementation.CreateXml(_project, xeRelation, saveBlocks);
            return xmlDoc;
        }

        /// <summary>
        /// Saves a modified or created project member.
        /// </summary>
        public override void Save()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // In Save, the early return and a thrown exception both pass through finally. After a
            // rollback that commit still runs.
            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Save new metadata
                SaveMetadata();

                //Check whether any extended data has been loaded since last save. Return early if not.
                if (!_extendedDataCached)
                    return;

                //Tell the project that it might have been extended
                _project.ForceMinimumVersion(GetMinimumVersion(false));
                _project.ReactToSave();

                //Store XML implementation block
                _storedInXml = true;
                XmlDocument xmlDoc = CreateXml(true, false);
                long newOffset = _project.SaveXmlBlock(xmlDoc, _dataOffset, _key);
                // SaveXmlBlock may move the block, so the offset it returns replaces the old one;
                // IsTemporary turns false once it is non-negative.
                _dataOffset = newOffset;

                //Save any relations referenced by this one
                _implementation.SaveReferencedRelations();

                _project.SaveTOC();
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
            // _dirty is not cleared when Save returns early because the data is not loaded.
            _dirty = false;
        }

        /// <summary>
        /// Called from Dispose method in base class once to signal data destruct.
        /// </summary>
        protected internal override void Dispose(bool clearUndoStack)
        {
            if (_disposed)
                return;

            if (_implementation != null)
                _implementation.Dispose();

            //Clear any event listeners still active for this object
            EventHub.DeregisterAllForListener(this);

            //Save changed cache if possible
            if (!CheckCacheSync() || _cacheInvalid)
            {
                if (_toFromCache != null)
                {
                    _toFromCache.Destroy();
                    _toFromCache = null;
                }
                if (_fromToCache != null)
                {
                    _fromToCache.Destroy();
                    _fromToCache = null;
                }
                Save();
            }
            
            base.Dispose(clearUndoStack);
        }

        /// <summary>
        /// Called by the project object to save essential data to the recovery stream.
        /// Must be implemented in a public fashion in derived classes.
        /// </summary>
        /// <param name="bw">Target writer</param>
        public override void SaveRecoveryInformation(BinaryWriter bw)
        {
            //Store object-key
            bw.Write(Key);

            //Save current XML
            XmlDocument xmlDoc = CreateXml(false, false);
            bw.Write(xmlDoc.OuterXml);

            //Save metadata
            _metadata.WriteState(bw);
        }

        /// <summary>
        /// Called by the project object to restore previously saved data from the recovery stream.
        /// Must be implemented in a public fashion in derived classes.
        /// </summary>
        /// <param name="br">Source reader</param>
        public override void Recover(BinaryReader br)
        {
            //Recover XML, set up internal properties
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(br.ReadString());
            InitFromXml(xmlDoc, null);

            //Recover metadata
            _metadata.ReadState(br);

            //Cached data is valid
            _extendedDataCached = true;

            //Object must be saved when transaction completes
            _dirty = true;
        }

        /// <summary>
        /// Resets the modified state of a project member back to the state
        /// immediately after the last Save().
        /// </summary>
        public override void Revert()
        {
            if (_disposed || !_extendedDataCached)
                return;

            //Check for new object - is destroyed
            if (IsTemporary)
            {
                _project.DeleteMember(_key);
                return;
            }

            //Fire 'before' revert event
            EventHub.FireEvent(null, this, EventHub.EventType.Reverted, false);

            //Revert actual implementation
            _implementation.Revert();

            //Fire 'after' revert event
            EventHub.FireEvent(null, this, EventHub.EventType.Reverted, true);
        }

        //To be called by Project during purge.
        //Destroys all memory-translated object fields so as to make it unloadable, until this object is normally re-saved.
        internal override void DeleteData(bool clearUndoStack)
        {
            if (_disposed)
                return;

            //Load extended data first if necessary
            if (!_extendedDataCached) LoadExtendedData();

            //Order implementation to destroy associated metadata
            _project.ClearMetadata(_key);
            // The metadata is cleared before the implementation data so that nothing is left
            // pointing at the removed entries.
            _implementation.DeleteData();

            //Destroy recordwise data
            if (_dataOffset >= 0)
            {
                _project.DeallocateBlock(_dataOffset);
                _dataOffset = -1;
            }

            //Destroy caches
            if (_fromToCache != null)
            {
                _fromToCache.Destroy();
                _fromToCache = null;
            }
            if (_toFromCache != null)
            {
                _toFromCache.Destroy();
                _toFromCache = null;
            }

            //Unset "extended data cached" flag
            _extendedDataCached = false;

            //Skip to below the top level dispose group
            base.Dispose(clearUndoStack);
            // This is set after base.Dispose so that the base routine still sees a live object.
            _disposed = true;
        }

        #endregion

        #region Properties =========================================================
        
        /// <summary>
        /// Returns a suitable binary implementation defined by this relation, e.g. a pointer into a file containing a cache.
        /// </summary>
        internal RelationImplementation Implementation
        {
            get { return _implementation; }
        }

        #endregion

        #region Memento Interface Redirection ======================================
        //Operates directly on the Implementation object

        /// <summary>
        /// Creates a memento / snapshot of the current state of the Memento-Originator.
        /// </summary>
        public override IMemento CreateMemento()
        {
            // The implementation object itself is the memento; it is the same instance, not a
            // copy, so later changes to it also change the snapshot.
            return _implementation;
        }

        /// <summary>
        /// Restores the state of a Memento
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            _implementation = (RelationImplementation)memento;
        }

        /// <summary>
        /// Returns the next block code at a certain offset for a serial operation
        /// </summary>
        /// <param name="blockCode">Current block code / 0 if fist block</param>
        /// <returns>New block code, -1 if finished</returns>
        public override long GetBaseOffset(int blockCode)
        {
            return _implementation.GetBaseOffset(blockCode);
        }

        #endregion

        #region Interface methods / properties ======================================

        //N.b. All functions are called with lock already held and extended data guaranteed to be loaded.

        /// <summary>
        /// Fires the undo-stack-changed event
        /// </summary>
        protected override void FireUndoStackChanged()
        {
            //Relations do not fire anything on undo-stack changes
        }

        /// <summary>
        /// Fires, or postpones events according to a passed purge transaction hashtable.
        /// </summary>
        /// <param name="changes"></param>
        public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
            //Don't fire anything upon purge, events are fired by our proxy subscribers
            //based on the _actual_ actions performed
        }

        /// <summary>
        /// Retrieves the lowest file format version that will be able to contain this
        /// object's data. N.b. this is important for the meta data cache that depends
        /// for compressed data on data types ( = file format versions).
        /// </summary>
        /// <param name="forExport">Indicates whether the object is to be indirectly stored as part of an exported project</param>
        /// <returns>Lowest file format version</returns>
        public override ushort GetMinimumVersion(bool forExport)
        {
            // Export needs one format version higher than in-project storage.
            return forExport ? (ushort)3073 : (ushort)3072;
        }

        /// <summary>
        /// Loads the external part of the object data early, equal to a Revert() with
        /// no preceding modifications
        /// </summary>
        public override void LoadNow()
        {
            if (!_extendedDataCached)
                LoadExtendedData();
        }

        /// <summary>
        /// Returns the type of the relation object.
        /// </summary>
        public RelationType Type
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction(null);
                try
                {
                    ReadLock(current);

                    //Cache external metadata
                    if (!_extendedDataCached)
                        LoadExtendedData();

                    //Get link to actual implementation
                    return _implementation.Type;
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

        internal Layer FromLayer_Impl
        {
            get { CheckLayers(); return _fromLayer; }
        }

        /// <summary>
        /// Returns the source layer of this relation.
        /// </summary>
        public ILayer FromLayer
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction(null);
                try
                {
                    ReadLock(current);

                    //Cache external metadata
                    if (!_extendedDataCached)
                        LoadExtendedData();

                    return FromLayer_Impl;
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
        /// Returns the matched column on the source layer of a column value relation, else null.
        /// </summary>
        public IColumn FromColumn
        {
            get { LoadNow(); ColumnValueRelationImplementation cv = _implementation as ColumnValueRelationImplementation; return cv == null ? null : cv.FromColumn; }
        }

        /// <summary>
        /// Returns the matched column on the destination layer of a column value relation, else null.
        /// </summary>
        public IColumn ToColumn
        {
            get { LoadNow(); ColumnValueRelationImplementation cv = _implementation as ColumnValueRelationImplementation; return cv == null ? null : cv.ToColumn; }
        }

        internal Layer ToLayer_Impl
        {
            get { CheckLayers(); return _toLayer; }
        }

        /// <summary>
        /// Returns the destination layer of this relation.
        /// </summary>
        public ILayer ToLayer
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction(null);
                try
                {
                    ReadLock(current);

                    //Cache external metadata
                    if (!_extendedDataCached)
                        LoadExtendedData();

                    return ToLayer_Impl;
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

        internal IEnumerable<int> ConvertObjectKeys_FromTo_Impl(int fromKey)
        {
            //Ensure that cache trees are present
            if (_fromToCache == null)
            {
                // The from-to cache is created on first lookup with no backing offset; its
                // Reallocated handler writes the new offset into the relation's XML once the
                // relation has a stored block.
                _fromToCache = new RelationCacheTree(this, -1, 0);
                _fromToCache.AllocateBlock(1);
                _fromToCache.Reallocated += new RelationCacheTree.ReallocatedEvent(CacheReallocated);
            }
            // A pending invalidation is applied lazily here, on the next lookup, and clears both
            // directions at once, so a reset seen through one direction also discards the other
            // direction's cached pairs.
            if (_cacheInvalid)
            {
                if (_fromToCache != null)
                    _fromToCache.Invalidate();
                if (_toFromCache != null)
                    _toFromCache.Invalidate();
                _cacheInvalid = false;
            }

            //Search in _fromToCache cache for a list of objects reachable from object fromKey without applying filter conditions
            bool pairsAvailable = false;
            // Any entry at all for fromKey, including only the -1 marker, means this key was
            // already computed, so the implementation is not consulted again.
            foreach (int toKey in _fromToCache.GetAll(fromKey))
            {
                pairsAvailable = true;

                // Object keys are taken to be non-negative; a negative value is the "no partners"
                // marker written below.
                if (toKey < 0)
                    continue; //Endpoint marker, not actually a pair

                yield return toKey;
            }

            //If no such list is available, create and save it
            if (pairsAvailable)
                yield break;

            //Get list of objects indices reachable from given index according to the implemented relationship
            foreach (int toKey in _implementation.ConvertObjectKeys_FromTo(fromKey))
            {
                pairsAvailable = true;

                //Save link in cache
                _fromToCache.Add(fromKey, toKey);

                //Yield to caller
                yield return toKey;
            }

            //Store endpoint marker
            if (!pairsAvailable)
                _fromToCache.Add(fromKey, -1);
        }

        internal int[] ConvertObjectKeys_FromTo_Impl(int[] fromKeys)
        {
            // The dictionary removes duplicates when several source keys reach the same target,
            // for example sources {1,2} both reaching 7 give {7}. The result is sorted ascending
            // and is empty when fromKeys is empty.
            Dictionary<int, bool> addedIndices = new Dictionary<int, bool>();
            foreach (int fromKey in fromKeys)
                foreach (int toKey in ConvertObjectKeys_FromTo_Impl(fromKey))
                    addedIndices[toKey] = true;

            int[] indicesArray = new int[addedIndices.Count];
            addedIndices.Keys.CopyTo(indicesArray, 0);
            Array.Sort(indicesArray);
            return indicesArray;
        }

        internal IEnumerable<int> ConvertObjectKeys_ToFrom_Impl(int toKey)
        {
            //Ensure that cache trees are present
            if (_toFromCache == null)
            {
                _toFromCache = new RelationCacheTree(this, -1, 0);
                _toFromCache.AllocateBlock(1);
                _toFromCache.Reallocated += new RelationCacheTree.ReallocatedEvent(CacheReallocated);
            }
            if (_cacheInvalid)
            {
                if (_fromToCache != null)
                    _fromToCache.Invalidate();
                if (_toFromCache != null)
                    _toFromCache.Invalidate();
                _cacheInvalid = false;
            }

            //Search in cache for a list of objects reachable from index
            bool pairsAvailable = false;
            foreach (int fromKey in _toFromCache.GetAll(toKey))
            {
                pairsAvailable = true;

                // Negative values are the endpoint marker for a key with no partners, never real
                // object keys.
                if (fromKey < 0)
                    continue; //Endpoint marker, not actually a pair

                yield return fromKey;
            }

            //If no such list is available, create and save it
            if (pairsAvailable)
                yield break;

            //Get list of objects indices reachable from given index according to the implemented relationship
            foreach (int fromKey in _implementation.ConvertObjectKeys_ToFrom(toKey))
            {
                pairsAvailable = true;

                //Save link in cache
                _toFromCache.Add(toKey, fromKey);

                //Yield to caller
                yield return fromKey;
            }

            //Store endpoint marker
            if (!pairsAvailable)
                _toFromCache.Add(toKey, -1);
        }

        /// <summary>
        /// This works like the from-to mass variant: results are merged without duplicates and
        /// sorted ascending.
        /// </summary>
        internal int[] ConvertObjectKeys_ToFrom_Impl(int[] toKeys)
        {
            Dictionary<int, bool> addedIndices = new Dictionary<int, bool>();
            foreach (int toKey in toKeys)
                foreach (int fromKey in ConvertObjectKeys_ToFrom_Impl(toKey))
                    addedIndices[fromKey] = true;

            int[] indicesArray = new int[addedIndices.Count];
            addedIndices.Keys.CopyTo(indicesArray, 0);
            Array.Sort(indicesArray);
            return indicesArray;
        }

        /// <summary>
        /// Mass variant of ConvertObjectKeys_FromTo
        /// </summary>
        /// <remarks>Useful because of lower lock contention in multithreaded environments</remarks>
        /// <param name="fromKeys">Source layer keys</param>
        /// <returns>Sorted container layer keys without duplicates</returns>
        public int[] ConvertObjectKeys_FromTo(int[] fromKeys)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                // A relation with a missing layer or implementation returns null here, not an
                // empty array, so callers must check for null.
                if (!IsValid)
                    return null;

                return ConvertObjectKeys_FromTo_Impl(fromKeys);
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

        /// <summary>
        /// Mass variant of ConvertObjectKeys_ToFrom
        /// </summary>
        /// <remarks>Useful because of lower lock contention in multithreaded environments</remarks>
        /// <param name="toKeys">Destination layer keys</param>
        /// <returns>Sorted contained layer keys without duplicates</returns>
        public int[] ConvertObjectKeys_ToFrom(int[] toKeys)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                if (!IsValid)
                    return null;

                return ConvertObjectKeys_ToFrom_Impl(toKeys);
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

        public int[] ConvertObjectKeys_FromTo(int[] fromKeys, string filterFormula)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                if (!IsValid)
                    return null;

                int[] unfiltered = ConvertObjectKeys_FromTo_Impl(fromKeys);

                // A null or empty formula means no filtering, and the sorted unfiltered keys are
                // returned.
                if (filterFormula == null || filterFormula.Equals(string.Empty))
                    return unfiltered;

                List<int> filtered = new List<int>();
                using (FormulaBrick brick = _toLayer.ParsePredicate(filterFormula))
                {
                    foreach (int unsortedIndex in unfiltered)
                    {
                        object rawResult = brick.Evaluate(_toLayer.GetUnsortedObjectIndex(unsortedIndex));
                        // Only a result that is exactly boolean true is kept; DBNull, false and
                        // non-boolean values drop the object.
                        if (!Convert.IsDBNull(rawResult) && rawResult.Equals(true))
                            filtered.Add(unsortedIndex);
                    }
                }
                return filtered.ToArray();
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

        public int[] ConvertObjectKeys_ToFrom(int[] toKeys, string filterFormula)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                if (!IsValid)
                    return null;

                int[] unfiltered = ConvertObjectKeys_ToFrom_Impl(toKeys);

                if (filterFormula == null || filterFormula.Equals(string.Empty))
                    return unfiltered;

                // This brick is placed in a using block, like the from-to variant.
                List<int> filtered = new List<int>();
                using (FormulaBrick brick = _fromLayer.ParsePredicate(filterFormula))
                {
                    foreach (int unsortedIndex in unfiltered)
                    {
                        object rawResult = brick.Evaluate(_fromLayer.GetUnsortedObjectIndex(unsortedIndex));
                        if (!Convert.IsDBNull(rawResult) && rawResult.Equals(true))
                            filtered.Add(unsortedIndex);
                    }
                }
                // The filtered list keeps the sorted order of the unfiltered keys.
                return filtered.ToArray();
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

        /// <summary>
        /// Returns whether the relation has been created/destroyed since the last project save.
        /// </summary>
        public bool IsTemporary
        {
            get { return _dataOffset < 0; }
        }

        /// <summary>
        /// Returns a list of layers referenced by this relation object. This includes the symbolic
        /// endpoints as well as any other layers referenced by a complex type of relation.
        /// </summary>
        /// <returns>Referenced layers</returns>
        public ILayer[] ReferencedLayers
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction(null);
                try
                {
                    ReadLock(current);
                    if (!_extendedDataCached)
                        LoadExtendedData();
                    return _implementation.ReferencedLayers;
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

        #region Import/Export implementation ========================================

        //This part of the class is concerned with cloning the object into different projects

        /// <summary>
        /// Duplicates this relation into a project that is not the source project.
        /// </summary>
        /// <param name="newProject">Target project</param>
        internal void DuplicateTo(Project newProject)
        {
            //Tell the project that it might need to be extended
            newProject.ForceMinimumVersion(GetMinimumVersion(false));

            //Store XML implementation block
            XmlDocument xmlDoc = CreateXml(false, true);
            long newOffset = newProject.SaveXmlBlock(xmlDoc, -1, _key);

            //Create object representation and link it to the project
            Relation newRelation = new Relation(newProject, _key, _name, newOffset);
            newRelation.LoadExtendedData();
            
            //Invalidate cached relationship pairs information
            //(they need to be regenerated since the layer configuration has changed)
            newRelation._toFromCache = newRelation._fromToCache = null;

            //Add member to target project
            newProject.AddMember(newRelation);

            //Duplicate any data blocks
            newRelation._implementation.DuplicateBlocks(_implementation, _project, newProject);

            //Save any changes
            newRelation._dirty = true;
            newRelation.Save();
        }

        #endregion

        #region Public methods ======================================================

        /// <summary>
        /// If this object represents a custom relationship, pairs can be added to
        /// the Relationship-Index through this method.
        /// </summary>
        /// <param name="fromKey">Source index</param>
        /// <param name="toKey">Destination index</param>
        public void AddCustomPair(int fromKey, int toKey)
        {
            if (Type != RelationType.CustomRelation)
                throw new NotSupportedException();
            ((CustomRelationImplementation)_implementation).Add(fromKey, toKey);
        }

        /// <summary>
        /// Creates a clone of this relation for a set of updated layers.
        /// </summary>
        /// <param name="settings">Update info object that enumerates references to layers</param>
        /// <returns>New relation or NULL if unchanged</returns>
        public IRelation CloneForNewLayers(LayerUpdateSettings settings)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                //Gather layers referenced by this relation
                ILayer[] references = ReferencedLayers;

                //See if any of these layers have changed
                bool changed = false;
                // References are compared by instance identity, so only the exact old layer
                // objects listed in settings count as changed.
                foreach (ILayer layer in settings.OldLayers)
                    if (Array.IndexOf(references, layer) >= 0)
                    {
                        changed = true;
                        break;
                    }
                // The unchanged relation itself is returned here, not null, despite what the
                // summary says.
                if (!changed)
                    return this;

                //See if this relation type can even be redirected for new layers
                if (!_implementation.CanCloneForNewLayers)
                    return null;

                //Prepare layer references for the new relation object
                ILayer newFrom = _fromLayer, newTo = _toLayer;
                // OldLayers and NewLayers are parallel arrays; the same position maps an old layer
                // to its replacement. An endpoint that is not listed keeps its current layer.
                int fromIndex = Array.IndexOf(settings.OldLayers, _fromLayer);
                if (fromIndex >= 0)
                    newFrom = settings.NewLayers[fromIndex];
                int toIndex = Array.IndexOf(settings.OldLayers, _toLayer);
                if (toIndex >= 0)
                    newTo = settings.NewLayers[toIndex];

                //Create new relation object
                Relation newRelation = new Relation(this.Type, _project, _name, newFrom as Layer, newTo as Layer);

                //Create cloned implementation object
                RelationImplementation newImpl = _implementation.CloneForNewLayers(settings, newRelation);
                newRelation._implementation = newImpl;

                //Add new relation to the project
                _project.AddMember(newRelation);
                // The clone is added without calling Save, so it stays temporary (negative data
                // offset) until it is saved.
                EventHub.FireEvent(null, _project, EventHub.EventType.MembersChanged, true, newRelation.Key);
                Backend.FireGenericCommitEvent(false);

                //Fire enqueued events
                _project.FireChanged(ProjectChangeTypes.Membership, false, newRelation.Key);
                Backend.FireGenericCommitEvent(true);

                //Return preliminary clone
                return newRelation;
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

        /// <summary>
        /// Returns/determines whether this relation is still valid. This
        /// fails on a number of conditions, e.g. when a column-relation's
        /// references to one of its columns have become invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_disposed)
                    return false;

                if (!_extendedDataCached)
                    LoadExtendedData();

                //Execute most rigid layer checks
                CheckLayers();
                if (_fromLayer == null)
                    return false;
                if (_toLayer == null)
                    return false;
                if (_implementation == null)
                    return false;
                
                //Consult implementation
                return _implementation.IsValid;
            }
        }

        //Sets up layer-references to FromLayer and ToLayer from Layer-Keys stored
        private void CheckLayers()
        {
            //First layer
            if (_fromLayer == null || _fromLayer.Disposed)
            {
                try
                {
                    _fromLayer = _project.GetLayer(_fromLayerKey) as Layer;
                    if (_fromLayer != null && _fromLayer.Disposed)
                        _fromLayer = null;
                }
                catch { _fromLayer = null; }
            }

            //Second layer
            if (_toLayer == null || _toLayer.Disposed)
            {
                try
                {
                    _toLayer = _project.GetLayer(_toLayerKey) as Layer;
                    if (_toLayer != null && _toLayer.Disposed)
                        _toLayer = null;
                }
                catch { _toLayer = null; }
            }
        }

        //CacheReset-Event indicates dynamic data changes
        private void HandleCacheReset(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            // args[0] is the layer whose data changed; the listeners for its Reverted and Saved
            // events are added once, the first time that layer is seen.
            Layer places = (Layer)args[0];
            //Register a listener lazily to avoid undue load on memory management
            if (!_layerStates.ContainsKey(places))
            {
                EventHub.Register(new EventHub.Listener(HandleReverted), places, EventHub.EventType.Reverted);
                EventHub.Register(new EventHub.Listener(HandleSaved), places, EventHub.EventType.Saved);

                // Dirty means that layer has changes not yet saved or reverted; CheckCacheSync
                // refuses to act while any layer is dirty.
                _layerStates[places] = LayerState.Dirty;
            }
            else
                _layerStates[places] |= LayerState.Dirty;
            _cacheInvalid = true;
        }

        //Reverted-Event on layers indicates possibility to set off dirty-flag
        private void HandleReverted(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            Layer places = (Layer)sender;
            if (_layerStates.ContainsKey(places))
            {
                LayerState state = _layerStates[places];
                // A revert after a dirty phase still leaves cache entries built from the discarded
                // data, so the cache is marked invalid.
                if ((state & LayerState.Dirty) != LayerState.Synchronized)
                    _cacheInvalid = true;
                // A save earlier in the sequence is remembered; otherwise the layer returns to
                // Synchronized.
                if ((state & LayerState.UnsyncedSaved) != LayerState.Synchronized)
                    _layerStates[places] = LayerState.UnsyncedSaved;
                else
                    _layerStates[places] = LayerState.Synchronized;

                // While another layer is still dirty the caches are saved in their invalid state,
                // so the stored pairs are not trusted later.
                if (!CheckCacheSync())
                {
                    if (_fromToCache != null)
                        _fromToCache.SaveInvalid();
                    if (_toFromCache != null)
                        _toFromCache.SaveInvalid();
                }
            }
        }

        //Saved-Event on layers indicates possibility to set off dirty-flag
        internal void HandleSaved(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            Layer places = (Layer)sender;
            if (_layerStates.ContainsKey(places))
            {
                LayerState state = _layerStates[places];
                // A dirty layer that is saved becomes UnsyncedSaved, which makes CheckCacheSync
                // re-save the caches instead of reverting them.
                if (state != LayerState.Synchronized)
                    _layerStates[places] = LayerState.UnsyncedSaved;
                CheckCacheSync(); //Supposed to catch any broken links due to deletes
            }
        }

        //Checks whether the cache and storage are in sync, and reverts or saves the caches accordingly.
        //Returns false while modifications on related layers are still pending.
        private bool CheckCacheSync()
        {
            // Here "true" means every tracked layer was only reverted, so the stored caches still
            // match and can be restored. Any saved layer makes the caches save instead.
            bool hasSaveChanges = true;
            foreach (LayerState state in _layerStates.Values)
            {
                //there are still modifications pending; we cannot do anything
                if ((state & LayerState.Dirty) != LayerState.Synchronized)
                    return false;
                if ((state & LayerState.UnsyncedSaved) != LayerState.Synchronized)
                    hasSaveChanges = false;
            }

            // With no layers tracked the loop does nothing and the caches are reverted to their
            // stored state.
            if (hasSaveChanges)
            {
                //caches can be revert.
                if (_fromToCache != null)
                    _project.Revert(_fromToCache.DataOffset, _key);
                if (_toFromCache != null)
                    _project.Revert(_toFromCache.DataOffset, _key);
                _cacheInvalid = false;
            }
            else
            {
                //recreate caches and save them.
                if (_fromToCache != null)
                {
                    if (_cacheInvalid)
                        _fromToCache.Invalidate();
                    _project.Save(_fromToCache.DataOffset, _key);
                }
                if (_toFromCache != null)
                {
                    if (_cacheInvalid)
                        _toFromCache.Invalidate();
                    _project.Save(_toFromCache.DataOffset, _key);
                }
                // After the caches are saved, the layer tracking starts over; the event listeners
                // stay registered.
                _layerStates.Clear();
                _cacheInvalid = false;
            }
            return true;
        }

        //Invalidates cache trees that require relation recomputation even in RAM runtime mode
        private void CheckCacheValidity()
        {
            if (_cacheInvalid) //relations invalid due to layer settings change
            {
                if (_toFromCache != null)
                    _toFromCache.Invalidate();
                if (_fromToCache != null)
                    _fromToCache.Invalidate();
            }
        }

        /// <summary>
        /// Indicates whether this relation is sticky
        /// </summary>
        public bool Sticky
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction(null);
                try
                {
                    ReadLock(current);
                    return _sticky;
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

            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                Transaction current = StartAndGetTransaction("TA_ChangeRelationSticky");
                try
                {
                    WriteLock(current);
                    if (_sticky == value) return;
                    _sticky = value;
                    Save();
                    ClearUndoStack();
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
        /// Collects all relations on which the current object depends. However, this does not include
        /// recursive dependencies.
        /// </summary>
        /// <param name="keepDict">A dictionary of relations to keep, which is appended to by this method.</param>
        internal void CollectKeepRelations(Dictionary<Relation, bool> keepDict)
        {
            if (!IsValid)
                return;

            // Sticky relations always seed the keep set; non-sticky ones take part only if a
            // caller added them already.
            if (_sticky)
                keepDict[this] = true;

            if (keepDict.ContainsKey(this))
                _implementation.CollectKeepRelations(keepDict);
        }

        /// <summary>
        /// Collects all columns on which this relation depends.
        /// </summary>
        /// <param name="cols">A boolean dictionary to append columns to</param>
        internal void CollectColumns(Dictionary<Column, bool> cols)
        {
            _implementation.CollectColumns(cols);
        }

        /// <summary>
        /// Called before export. Perform initialization required before calling SaveToStream.
        /// </summary>
        /// <param name="exportedMembers">List of members being exported</param>
        internal void PrepareExport(List<IProjectMember> exportedMembers)
        {
            //Prevent cycles
            if (exportedMembers.Contains(this))
                return;

            //Check validity
            if (!IsValid)
                return;

            //Tell implementation
            _implementation.PrepareExport(exportedMembers);

            //Include this member
            exportedMembers.Add(this);
        }

        /// <summary>
        /// Saves this relation data to a binary stream suitable for importing. The key of the relation can be rewritten; an other project is responsible for rewriting the string layer keys.
        /// </summary>
        /// <param name="bw">Target writer</param>
        internal void SaveToStream(BinaryWriter bw)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction current = StartAndGetTransaction(null);
            try
            {
                //Obtain base metadata, exit early if not safely possible
                ReadLock(current);

                //Check whether extended metadata has been loaded
                if (!_extendedDataCached)
                    LoadExtendedData();

                //Stream marker byte
                bw.Write((byte)138);

                //Stream old key
                bw.Write(Tools.GetIntKey(_key));

                //Stream Name
                byte[] bName = Encoding.UTF8.GetBytes(_name);
                bw.Write(bName.Length);
                bw.Write(bName);

                //Create XML and write to stream
                XmlDocument xmlDoc = CreateXml(false, true);
                Project.WriteXmlBlock(xmlDoc, bw); // N.b. PrepareForExports() was called already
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

        /// <summary>
        /// Creates a relation object from a binary stream supplying a Save() form.
        /// </summary>
        /// <param name="stream">Source stream</param>
        /// <param name="progressCallback">Callback for progress notifications delivered enough in advance</param>
        /// <param name="project">Destination project</param>
        /// <param name="keyRewriteTable">A table to enter new key translations into</param>
        /// <returns>New relation or NULL</returns>
        internal static unsafe IRelation LoadFromStream(Stream stream, ProgressUpdateCallback progressCallback, Project project, Dictionary<int, int> keyRewriteTable)
        {
            //Read old key
            byte[] bufferList = new byte[4];
            Backend.ReadComplete(stream, bufferList, 0, 4);
            int oldKey = System.BitConverter.ToInt32(bufferList, 0);

            //Read object Name
            Backend.ReadComplete(stream, bufferList, 0, 4);
            int lenName = System.BitConverter.ToInt32(bufferList, 0);
            bufferList = new byte[lenName];
            Backend.ReadComplete(stream, bufferList, 0, lenName);
            string name = Encoding.UTF8.GetString(bufferList);

            //Read block offset
            byte[] bufferLong = new byte[8];
            Backend.ReadComplete(stream, bufferLong, 0, 8);
            long dataOffset = System.BitConverter.ToInt64(bufferLong, 0);

            //Generate new key
            int newKey = project.CreateMemberKey();
            // The new key is recorded before the block import so that nested references in the XML
            // can be rewritten during FinishImport.
            keyRewriteTable[oldKey] = newKey;

            //Create block
            long newDataOffset = project.AllocateBlock(newKey, dataOffset);

            //Copy datablock from stream
            project.BlockImport(stream, newDataOffset, dataOffset - sizeof(RGX_BlockHeader), Tools.CreateResourceKey(ProjectResourceType.Relation, newKey), true);

            //Create new member
            Relation newRelation = new Relation(project, Tools.CreateResourceKey(ProjectResourceType.Relation, newKey), name, newDataOffset);
            newRelation.FinishImport(keyRewriteTable);

            //If XML reveals object to be invalid, destroy it
            if (!newRelation.IsValid)
            {
                newRelation.DeleteData(true);
                newRelation.Dispose(true);
                // The mapping is withdrawn so that later imported members do not bind to the
                // discarded relation.
                keyRewriteTable.Remove(oldKey);
                return null;
            }

            //Append member object to projects data structure
            project.AddMember(newRelation);

            //Save relation so that caches are later computed
            newRelation.Save();

            return newRelation;
        }

        //Fires enqueued transaction events
        internal void HandleFromChanged(Transaction ta, bool postEvent, EventHub.ObjectRange or)
        {
            // Only the post-event phase invalidates the caches; the pre-event still uses the old
            // pairs to find the affected objects.
            if (postEvent)
                _cacheInvalid = true;

            //Compute OR for ToLayer
            EventHub.ObjectRange orTo = new EventHub.ObjectRange(int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1);
            Layer fl = FromLayer_Impl, tl = ToLayer_Impl;
            if (fl == null || tl == null)
                return;

            //Gather all objects that are related to objects in the 'from' OSL
            Dictionary<int, bool> pkObjects = new Dictionary<int, bool>();
            foreach (int idxObject in or.UnsortedIndices(fl))
            {
                int fkObject = fl.UnsortedIndexToKey_Impl(idxObject);
                foreach (int pkObject in ConvertObjectKeys_FromTo_Impl(fkObject))
                    pkObjects[pkObject] = true;
            }

            //Create ObjectRange that contains all index-fields that are required by its description, but no
            //more
            foreach (int j in pkObjects.Keys)
            {
                // Keys are turned into unsorted and sorted indices, and all three identifiers
                // widen the range.
                int uti = tl.GetUnsortedObjectIndex(j); //Apply lazy data loading
                int sti = tl.UnsortedIndexToSortedIndex_Impl(uti);
                orTo = orTo.Extend(uti, sti, j);
            }

            //Fire events
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationChanged_FromSide, postEvent, or);
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationChanged_ToSide, postEvent, orTo);
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationInvalidateCache, postEvent, FromLayer_Impl);
        }

        //Fires enqueued transaction events
        internal void HandleToChanged(Transaction ta, bool postEvent, EventHub.ObjectRange or)
        {
            if (postEvent)
                _cacheInvalid = true;

            //Compute OR for FromLayer
            EventHub.ObjectRange orFrom = new EventHub.ObjectRange(int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1);
            Layer fl = FromLayer_Impl, tl = ToLayer_Impl;
            if (fl == null || tl == null)
                return;

            //Gather all objects that are related to objects in the 'to' OSL
            Dictionary<int, bool> fkObjects = new Dictionary<int, bool>();
            foreach (int idxObject in or.UnsortedIndices(tl))
            {
                int pkObject = tl.UnsortedIndexToKey_Impl(idxObject);
                foreach (int fkObject in ConvertObjectKeys_ToFrom_Impl(pkObject))
                    fkObjects[fkObject] = true;
            }

            //Create ObjectRange that contains all index-fields that are required by its description,
            //but no more
            foreach (int i in fkObjects.Keys)
            {
                int uti = fl.GetUnsortedObjectIndex(i); //Apply lazy data loading
                int sti = fl.UnsortedIndexToSortedIndex_Impl(uti);
                orFrom = orFrom.Extend(uti, sti, i);
            }

            //Fire events
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationChanged_FromSide, postEvent, orFrom);
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationChanged_ToSide, postEvent, or);
            EventHub.FireEvent(ta, this, EventHub.EventType.RelationInvalidateCache, postEvent, ToLayer_Impl);
        }

        //Starts delayed event loop if in delayed mode
        internal void HandleUpdatePending(Transaction ta)
        {
            EventHub.FireEvent(ta, this, EventHub.EventType.DataUpdatePending, true);
        }

        #endregion

        #region Overrides to avoid cascading event replay ===========================

        public override bool SaveForReplay(EventHub.EventType type)
        {
            //Inhibit cascades from this type
            if (type == EventHub.EventType.RelationChanged_FromSide || type == EventHub.EventType.RelationChanged_ToSide)
                return false;
            return base.SaveForReplay(type);
        }

        #endregion
    }
}
