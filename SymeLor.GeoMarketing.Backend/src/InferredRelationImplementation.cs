/*
 * Chains several relations end to end so that object keys can be translated from the outer layer
 * of the first relation to the outer layer of the last. Each constructor first fills _relations,
 * from an array or from relationRef XML elements. BuildSwapped then chooses a direction for each
 * link. UpdateRefLayers runs after it because it reads _swapped: it flattens nested inferred
 * relations into _baseRelations and records the layer path. Key conversion walks _relations with
 * _swapped, the inner-layer conversions walk the flattened arrays, and change events from any
 * member relation are translated and re-fired on the owning relation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    // an inferred relation works like this:
    // _relations[0] links a set of key-values in _relations[0].ReferencedLayer[X, X+1] to key-values in _relations[0].ReferencedLayer[Y,Y+1]
    // X, X+1 and Y,Y+1 are allowed to be in any order.
    // in other words, it switches to the other side of the relation as soon as possible.
    // then, from this we go to _relations[1], switching sides again if necessary.
    // we end up with a chain of relations, and some of them will be _swapped[i] == true, others _swapped[i] == false.
    // this class knows how to take the original list of relations and their key-values and output a chain of relations
    // connecting the key-values from side to side.

    internal class InferredRelationImplementation : RelationImplementation
    {        
        /// <summary>
        /// The chain as given, index-aligned with _swapped; a swapped entry is traversed from its
        /// To side to its From side.
        /// </summary>
        private Relation[] _relations;
        private bool[] _swapped;

        /// <summary>
        /// The flattened chain: each nested inferred relation is replaced by its own base
        /// relations, and _baseSwapped gives the effective direction of each.
        /// </summary>
        private Relation[] _baseRelations;
        private bool[] _baseSwapped;

        /// <summary>
        /// Layer path along the flattened chain, one entry longer than _baseRelations: entry i is
        /// entered before base relation i and entry i+1 is left after it. For example, unswapped
        /// A→B and B→C give [A, B, C].
        /// </summary>
        private ILayer[] _referencedLayers;
        
        public InferredRelationImplementation(Relation myRelation, Relation[] relations) : base(myRelation)
        {
            // An empty chain is rejected because BuildSwapped and UpdateRefLayers index the first
            // element.
            if (relations.Length == 0)
                throw new ArgumentException();
            
            // Array.Clone makes a shallow copy, so later changes to the caller's array do not
            // alter the chain.
            _relations = (Relation[])relations.Clone();
                        
            // Must precede UpdateRefLayers, which reads _swapped to order and orient the base
            // relations.
            BuildSwapped();
            UpdateRefLayers();
            
            // Subscribes to every member so its changes reach the owning relation; Dispose removes
            // these registrations again.
            foreach(Relation r in _relations)
            {
                EventHub.Register(HandleChanged, r, EventHub.EventType.RelationChanged_FromSide); 
                EventHub.Register(HandleChanged, r, EventHub.EventType.RelationChanged_ToSide);
                EventHub.Register(HandleInvalidate, r, EventHub.EventType.RelationInvalidateCache);
            }
        }

        /// <summary>
        /// Reads the relationRef children written by CreateXml. Keys without "-" are treated as
        /// numeric and remapped through keyRewriteTable when the table contains them.
        /// </summary>
        public InferredRelationImplementation(Project project, XmlElement element, Relation rel, Dictionary<int, int> keyRewriteTable) : base(rel)
        {
            List<Relation> rels = new List<Relation>();
            foreach(XmlElement e in element.SelectNodes("relationRef"))
            {
                string relKey = XmlTools.GetStringAttribute(e, "relationKey", "");

                // rewrite gfkintern keys
                if (keyRewriteTable != null && !relKey.Contains("-"))
                {
                    int key = Tools.GetIntKey(relKey);
                    if (keyRewriteTable.ContainsKey(key))
                        relKey = Tools.CreateResourceKey(ProjectResourceType.Relation, keyRewriteTable[key]);
                }
                
                // A lookup result that is not a Relation becomes null through the as cast.
                rels.Add(project.GetRelation(relKey) as Relation);
            }            
            _relations = rels.ToArray();

            BuildSwapped();
            UpdateRefLayers();

            foreach(Relation r in _relations)
            {
                EventHub.Register(HandleChanged, r, EventHub.EventType.RelationChanged_FromSide); 
                EventHub.Register(HandleChanged, r, EventHub.EventType.RelationChanged_ToSide);
                EventHub.Register(HandleInvalidate, r, EventHub.EventType.RelationInvalidateCache);
            }
        }

        /// <summary>
        /// Forwards a cache invalidation from any member unchanged to the owning relation.
        /// </summary>
        public void HandleInvalidate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, _relation, EventHub.EventType.RelationInvalidateCache, postEvent, args);
        }
        
        public void HandleChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {            
            // A sender outside the chain is ignored.
            int myIndex = Array.IndexOf(_relations, sender);
            if (myIndex < 0)
                return;

            // The XOR picks which end of the chain the change concerns. A FromSide change on an
            // unswapped link, or a ToSide change on a swapped one, lies on the side facing the
            // start of the chain, so keys are walked backwards. Otherwise they are walked
            // forwards. Example: link 2 unswapped firing FromSide sends its keys back through
            // links 1 and 0.
            if ((type == EventHub.EventType.RelationChanged_FromSide) ^ _swapped[myIndex])
            {
                EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
                // Keys are read against the layer on the side that actually changed.
                int[] keys = range.Keys(type == EventHub.EventType.RelationChanged_ToSide ? _relations[myIndex].ToLayer_Impl : _relations[myIndex].FromLayer_Impl);
                                
                // Walking back, an unswapped link i is entered at its To side, so it is converted
                // To→From; a swapped link is converted From→To.
                for (int i = myIndex - 1; i >= 0; i--)
                {
                    if (_swapped[i])
                        keys = _relations[i].ConvertObjectKeys_FromTo_Impl(keys);
                    else
                        keys = _relations[i].ConvertObjectKeys_ToFrom_Impl(keys);
                }
                
                // Starts from an empty range (minimums Int32.MaxValue, maximums -1) that Extend
                // widens per key with its unsorted index, sorted index and key; with no keys the
                // range is fired in this initial state.
                EventHub.ObjectRange or = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
                foreach (int key in keys)
                    or = or.Extend(_relation.FromLayer_Impl.GetUnsortedObjectIndex(key), _relation.FromLayer_Impl.GetSortedObjectIndex(key),
                        key);
                EventHub.FireEvent(ta, _relation, EventHub.EventType.RelationChanged_FromSide, postEvent, new object[] { or });
            }
            else
            {
                // Mirror case: keys move forward toward the To layer of the owning relation and
                // are re-fired as a ToSide change.
                int[] keys = ((EventHub.ObjectRange)args[0]).Keys(type == EventHub.EventType.RelationChanged_ToSide ? _relations[myIndex].ToLayer_Impl : _relations[myIndex].FromLayer_Impl);
                                
                for (int i = myIndex + 1; i < _relations.Length; i++)
                {
                    // Walking forward, a swapped link is traversed To→From and an unswapped one
                    // From→To.
                    if (_swapped[i])
                        keys = _relations[i].ConvertObjectKeys_ToFrom_Impl(keys);
                    else
                        keys = _relations[i].ConvertObjectKeys_FromTo_Impl(keys);
                }
                
                EventHub.ObjectRange or = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
                foreach (int key in keys)
                    or = or.Extend(_relation.ToLayer_Impl.GetUnsortedObjectIndex(key), _relation.ToLayer_Impl.GetSortedObjectIndex(key),
                        key);
                EventHub.FireEvent(ta, _relation, EventHub.EventType.RelationChanged_ToSide, postEvent, new object[] { or });
            }
        }
        
        public override void Dispose()
        {
            EventHub.DeregisterAllForListener(this);
            GC.SuppressFinalize(this);
        }
        
        public override bool IsValid
        {
            get
            {                
                // The relation is valid only if each direct member reports valid.
                foreach (Relation r in _relations)
                {
                    if (r.IsValid == false)
                        return false;
                }
                return true;
            }
        }
       
        private void BuildSwapped()
        {
            // 1. build list of swapped entries
            // 2. build list of referenced layers taking into account swapping. 
            // 3. convert to relations with base relations (no recursive InferredRelations)
            // so, the base relations have _swapped == false, and the internal list _swapped tells if the base relations must be used
            // in swapped state or not

            _swapped = new bool[_relations.Length];

            // A single relation has no neighbour to orient against, so it stays unswapped.
            if (_relations.Length == 1)
                return;

            ILayer cur = null;

            ILayer[] refsRel1 = _relations[0].ReferencedLayers;
            ILayer[] refsRel2 = _relations[1].ReferencedLayers;

            // The first two links are compared at both ends to find the layer they share, and the
            // first matching case wins. Example: link 0 references [A, B] and link 1 references
            // [C, A]. Neither B==C nor A==C matches, but A==A does, so both are swapped and cur
            // becomes C.
            if (refsRel1[refsRel1.Length-1] == refsRel2[0])
            {
                _swapped[0] = false;
                _swapped[1] = false;
                cur = refsRel2[refsRel2.Length-1];
            }
            else if (refsRel1[0] == refsRel2[0])
            {
                _swapped[0] = true;
                _swapped[1] = false;
                cur = refsRel2[refsRel2.Length - 1];
            }
            else if (refsRel1[0] == refsRel2[refsRel2.Length-1])
            {
                _swapped[0] = true;
                _swapped[1] = true;
                cur = refsRel2[0];
            }
            else if (refsRel1[refsRel1.Length - 1] == refsRel2[refsRel2.Length - 1])
            {
                _swapped[0] = false;
                _swapped[1] = true;
                cur = refsRel2[0];
            }
            else
                throw new ArgumentException();

            // From link 2 on, only the end matching cur is accepted. Only the first and last
            // entries of ReferencedLayers are compared.
            for (int i = 2; i < _relations.Length; i++)
            {
                ILayer[] refs = _relations[i].ReferencedLayers;

                if (cur == refs[0])
                {
                    _swapped[i] = false;
                    cur = refs[refs.Length-1];
                }
                else if (cur == refs[refs.Length - 1])
                {
                    _swapped[i] = true;
                    cur = refs[0];
                }
                else
                    throw new ArgumentException();
            }
        }

        private void UpdateRefLayers()
        {
            List<Relation> baseRels = new List<Relation>();
            List<bool> baseSwapped = new List<bool>();

            for (int i = 0; i < _relations.Length; i++)
            {
                // A nested inferred relation contributes its already flattened base relations
                // rather than itself.
                if (_relations[i].Type == RelationType.Inferred)
                {
                    InferredRelationImplementation impl = (InferredRelationImplementation)_relations[i].Implementation;
                    Relation[] rels = null;
                    bool[] swap = null;
                    impl.GetBaseRelations(out rels, out swap);
                    // A swapped nested relation is traversed backwards, so its base relations are
                    // appended in reverse order with each direction flipped. Example: nested [R1
                    // unswapped, R2 swapped] used swapped yields [R2 unswapped, R1 swapped].
                    if (_swapped[i])
                    {
                        for (int j = rels.Length - 1; j >= 0; j--)
                        {
                            baseRels.Add(rels[j]);
                            baseSwapped.Add(swap[j] == false);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < rels.Length; j++)
                        {
                            baseRels.Add(rels[j]);
                            baseSwapped.Add(swap[j]);
                        }
                    }
                }
                else
                {
                    baseRels.Add(_relations[i]);
                    baseSwapped.Add(_swapped[i]);
                }
            }            
            _baseRelations = baseRels.ToArray();
            _baseSwapped = baseSwapped.ToArray();
            
            _referencedLayers = new ILayer[_baseRelations.Length+1];
            // The path starts at the entry side of the first base relation; each further entry is
            // the exit side of base relation i.
            if (_baseSwapped[0])
                _referencedLayers[0] = _baseRelations[0].ToLayer_Impl;
            else
                _referencedLayers[0] = _baseRelations[0].FromLayer_Impl; 
            for (int i = 0; i < _baseRelations.Length; i++)
            {
                if (_baseSwapped[i])
                    _referencedLayers[i + 1] = _baseRelations[i].FromLayer_Impl;
                else
                    _referencedLayers[i + 1] = _baseRelations[i].ToLayer_Impl;
            }
        }
        
        /// <summary>
        /// Walks the links in order and keeps the set of keys reached at the current layer. Each
        /// key is mapped through link i in its traversal direction, and the dictionary acts as a
        /// set so keys reached by several paths collapse. If any step yields nothing, the result is
        /// empty. As an iterator, nothing runs until the result is enumerated.
        /// </summary>
        public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
        {
            Dictionary<int, bool> cur;
            Dictionary<int, bool> next;

            cur = new Dictionary<int, bool>();
            cur[fromKey] = true;

            for (int i = 0; i < _relations.Length; i++)
            {
                next = new Dictionary<int, bool>();

                foreach (int fromId in cur.Keys)
                {                    
                    if (_swapped[i])
                    {
                        foreach (int toId in _relations[i].ConvertObjectKeys_ToFrom_Impl(fromId))
                            next[toId] = true;
                    }
                    else
                    {
                        foreach (int toId in _relations[i].ConvertObjectKeys_FromTo_Impl(fromId))
                            next[toId] = true;
                    }
                }

                cur = next;
            }
            
            foreach (int toId in cur.Keys)
                yield return toId;
        }

        /// <summary>
        /// Mirror of ConvertObjectKeys_FromTo: starts at the last link, and each link is traversed
        /// opposite to its _swapped direction.
        /// </summary>
        public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
        {
            Dictionary<int, bool> cur;
            Dictionary<int, bool> next;

            cur = new Dictionary<int, bool>();
            cur[toKey] = true;

            for (int i = _relations.Length-1; i >= 0; i--)
            {
                next = new Dictionary<int, bool>();

                foreach (int fromId in cur.Keys)
                {                    
                    if (_swapped[i])
                    {
                        foreach (int toId in _relations[i].ConvertObjectKeys_FromTo_Impl(fromId))
                            next[toId] = true;
                    }
                    else
                    {
                        foreach (int toId in _relations[i].ConvertObjectKeys_ToFrom_Impl(fromId))
                            next[toId] = true;
                    }
                }

                cur = next;
            }
            
            foreach (int toId in cur.Keys)
                yield return toId;
        }

        public override ILayer[] ReferencedLayers
        {
            get
            {                
                // Returns a copy so callers cannot alter the stored path.
                return (ILayer[])_referencedLayers.Clone();                
            }
        }

        /// <summary>
        /// Hands out the internal arrays themselves, not copies. An enclosing inferred relation
        /// reads them in its UpdateRefLayers.
        /// </summary>
        public void GetBaseRelations(out Relation[] relations, out bool[] swapped)
        {            
            relations = _baseRelations;
            swapped = _baseSwapped;
        }

        public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
        {
            // Writes one relationRef per direct member rather than per flattened base relation;
            // this is the format the XML constructor reads back.
            foreach (Relation r in _relations)
            {
                XmlElement self = parent.OwnerDocument.CreateElement("relationRef");
                self.SetAttribute("relationKey", r.GetGlobalKey(project));

                parent.AppendChild(self);
            }
        }

        public override void SaveReferencedRelations()
        {
            // Saves only the direct members.
            foreach (Relation r in _relations)
                r.Save();
        }

        public override RelationType Type
        {
            get { return RelationType.Inferred; }
        }

        /// <summary>
        /// This method is called if the relation has contained layers with possibly changed relations.
        /// Check all contained layers and return object keys for the changed contained layers
        /// </summary>
        /// <param name="layer">contained layer which relations were changed</param>
        /// <param name="changedObjects">changed objects of the contained layers</param>
        /// <returns>changed object keys of the corresponding layer in the relation structure</returns>
        internal int[] ConvertObjectKeys_InnerFrom(Layer layer, int[] changedObjects)
        {
            Dictionary<int, bool> changed = new Dictionary<int, bool>();
            // Only inner layers are checked, because the first and last entries are the relation's
            // own sides. The layer may occur at several positions; keys from each position are
            // merged.
            for (int j = 1; j < _referencedLayers.Length - 1; j++)
            {
                if(_referencedLayers[j] == layer)
                {
                    int[] changedKeys = changedObjects;
                    // Walks back through base relations j-1 down to 0 to reach the From layer of
                    // the whole chain. Example: path [A, B, C] with layer B gives j=1 and one step
                    // back through base relation 0 to A.
                    for (int i = j - 1; i >= 0; i--)
                    {
                        if (_baseSwapped[i])
                            changedKeys = _baseRelations[i].ConvertObjectKeys_FromTo(changedKeys);
                        else
                            changedKeys = _baseRelations[i].ConvertObjectKeys_ToFrom(changedKeys);
                    }

                    foreach (int change in changedKeys)
                        changed[change] = true;
                }                
            }
            // The merged keys come out in dictionary enumeration order.
            int[] keys = new int[changed.Count];
            changed.Keys.CopyTo(keys, 0);
            return keys;
        }

        /// <summary>
        /// This method is called if the relation has contained layers with possibly changed relations.
        /// Check all contained layers and return object keys for the changed contained layers
        /// </summary>
        /// <param name="layer">contained layer which relations were changed</param>
        /// <param name="changedObjects">changed objects of the contained layers</param>
        /// <returns>changed object keys of the corresponding layer in the relation structure</returns>
        internal int[] ConvertObjectKeys_InnerTo(Layer layer, int[] changedObjects)
        {
            Dictionary<int, bool> changed = new Dictionary<int, bool>();
            for (int j = 1; j < _referencedLayers.Length - 1; j++)
            {
                if (_referencedLayers[j] == layer)
                {
                    int[] changedKeys = changedObjects;
                    // Starts at base relation j, the one leaving layer j, and walks to the end.
                    // Example: path [A, B, C] with layer B gives j=1 and converts through base
                    // relation 1 to C.
                    for (int i = j; i < _baseRelations.Length; i++)
                    {
                        if (_baseSwapped[i])
                            changedKeys = _baseRelations[i].ConvertObjectKeys_ToFrom(changedKeys);
                        else
                            changedKeys = _baseRelations[i].ConvertObjectKeys_FromTo(changedKeys);
                    }

                    foreach (int change in changedKeys)
                        changed[change] = true;
                }
            }
            int[] keys = new int[changed.Count];
            changed.Keys.CopyTo(keys, 0);
            return keys;
        }

        internal override bool CanCloneForNewLayers
        {
            get
            {
                // Checks the flattened base relations, since these are what CloneForNewLayers
                // copies.
                foreach (var r in _baseRelations)
                {
                    if(!r.Implementation.CanCloneForNewLayers)
                        return false;
                }
                return true;
            }
        }

        internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
        {
            // Cloning works on the flattened chain, so the new relation has no nesting. Its
            // constructor recomputes directions from the cloned relations' layers through
            // BuildSwapped.
            Relation[] baseRelations = (Relation[])_baseRelations.Clone();
            for (int i = 0; i < baseRelations.Length; i++)
            {
                baseRelations[i] = baseRelations[i].CloneForNewLayers(settings) as Relation;
                // A clone that is null or not a Relation aborts the whole clone with null.
                if (baseRelations[i] == null)
                    return null;
            }
            return new InferredRelationImplementation(newRelation, baseRelations);
        }

        internal override void CollectKeepRelations(Dictionary<Relation, bool> relations)
        {
            // Marks every base relation to keep and lets each add the relations it depends on.
            foreach (var relation in _baseRelations)
            {
                relations[relation] = true;
                relation.CollectKeepRelations(relations);
            }
        }

        internal override void PrepareExport(List<IProjectMember> exportedMembers)
        {
            // Export preparation is delegated to every base relation.
            foreach (var relation in _baseRelations)
            {
                relation.PrepareExport(exportedMembers);
            }
        }

        internal override void CollectColumns(Dictionary<Column, bool> cols)
        {
            // Columns are gathered from every base relation into the shared set.
            foreach (var relation in _baseRelations)
            {
                relation.CollectColumns(cols);
            }
        }
    }
}
