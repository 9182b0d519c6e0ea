/*
 * Represents one group in a map's tree of items and keeps an ordered list of children, which can
 * be nested groups, map layers or mixins. It can be built from a binary record (two reader
 * variants) or from an XML element, and it writes itself back with StoreTo or CreateXml, each
 * child preceded by a type byte. Public mutators open a named transaction on the owning Layout and
 * take a write lock. They save mementos for undo, fire before and after events through EventHub,
 * and roll back on an exception. Recursive helpers count layers depth-first through nested groups
 * to translate flat layer indices into positions inside particular groups.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using System.IO;

namespace SymeLor.GeoMarketing.Backend {
	/// <summary>
	/// The root group of a map is the one with no parent; Ungroup and Remove refuse to act on it.
	/// </summary>
	public class MapItemGroup : MapItem, IMapItemGroup {
		/// <summary>
		/// Creates an empty group and the MapLayerGroup that belongs to it; every other constructor
		/// chains here first and then overwrites key and name.
		/// </summary>
		public MapItemGroup(int key, string name, Map map, MapItemGroup parent)
			: base(key, map, parent) {

			_name = name;
			_items = new List<MapItem>();
			_mapLayerGroup = new MapLayerGroup(map, this);
		}

        /// <summary>
        /// Reads one group record: key (Int32), name byte length (Int32), UTF-8 name bytes, child
        /// count (Int32), then for each child a type byte followed by that child's record.
        /// </summary>
        public MapItemGroup(Map map, MapItemGroup parent, BinaryReader br, long offset)
            : this(-1, null, map, parent) {

            // After this, offset holds the record's file offset minus the current stream position,
            // so offset + Position later gives each child's file offset; e.g. offset 1000 at
            // position 200 becomes 800, and a child starting at position 230 is passed 1030.
            offset -= br.BaseStream.Position; // 'fudges' -offset' value

            _key = br.ReadInt32();
            int nameLength = br.ReadInt32();
            _name = Encoding.UTF8.GetString(br.ReadBytes(nameLength));

            int itemCount = br.ReadInt32();
            for (int k = 0; k < itemCount; k++) {
                MapItem item = null;

                // Type byte 0 is what this class's TypeByte writes for a nested group; 1 is read
                // as a layer and 2 as a mixin, and any other value adds no item and reads nothing
                // more for it.
                byte typeByte = br.ReadByte();
                switch (typeByte) {
                    case 0:
                        item = new MapItemGroup(_map, this, br, offset + br.BaseStream.Position);
                        break;
                    case 1:
                        MapLayer layer = new MapLayer(_map, this, br, offset + br.BaseStream.Position);
                        // A layer whose Layer came back null is not added to the group but put on
                        // the map's RemovedLayers list.
                        if (layer.Layer == null) {
                            ((Map)this.Map).RemovedLayers.Add(layer);
                            layer = null;
                        }
                        item = layer;
                        break;
                    case 2:
                        // Mixin record: map type (Int32), key byte length (Int32), UTF-8 metadata
                        // key, and a visibility byte where any nonzero value means visible; all of
                        // it is read even when the mixin is dropped, so the stream stays aligned
                        // for the next child.
                        int metadataMapType = br.ReadInt32();

                        int metadataKeyLength = br.ReadInt32();

                        string metadataKey = Encoding.UTF8.GetString(br.ReadBytes(metadataKeyLength));

                        bool visible = (br.ReadByte() != 0);

                        // The mixin is kept only when the project's backend yields a background
                        // map for its metadata key; otherwise the item stays null and is skipped.
                        if (MapMixin.GetBackgroundMap((Backend)_map.Owner.Project.Backend, metadataKey) != null)
                            item = new MapMixin(metadataMapType, metadataKey, _map, this, visible);
                        break;
                }
                if (item != null)
                    _items.Add(item);
            }
        }

        /// <summary>
        /// Same record layout and offset handling as the other binary constructor, but it hands the
        /// additional data stream, key rewrite table and progress callback on to nested groups and
        /// layers, and it adds a layer without checking whether its Layer is null.
        /// </summary>
        public MapItemGroup(Map map, MapItemGroup parent, BinaryReader br, long offset, Stream additionalDataStream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback)
            : this(-1, null, map, parent) {

            offset -= br.BaseStream.Position; // 'fudges' -offset' value

            _key = br.ReadInt32();
            int nameLength = br.ReadInt32();
            _name = Encoding.UTF8.GetString(br.ReadBytes(nameLength));

            int itemCount = br.ReadInt32();
            for (int k = 0; k < itemCount; k++) {
                MapItem item = null;

                byte typeByte = br.ReadByte();
                switch (typeByte) {
                    case 0:
                        item = new MapItemGroup(_map, this, br, offset + br.BaseStream.Position, additionalDataStream, keyRewriteTable, progressCallback);
                        break;
                    case 1:
                        item = new MapLayer(_map, this, br, offset + br.BaseStream.Position, additionalDataStream, keyRewriteTable, progressCallback);
                        break;
                    case 2:
                        int metadataMapType = br.ReadInt32(); 
                        int metadataKeyLength = br.ReadInt32();
                        string metadataKey = Encoding.UTF8.GetString(br.ReadBytes(metadataKeyLength));
                        bool visible = (br.ReadByte() != 0);
                        if (MapMixin.GetBackgroundMap((Backend)_map.Owner.Project.Backend, metadataKey) != null)
                            item = new MapMixin(metadataMapType, metadataKey, _map, this, visible);
                        break;
                }
                if(item != null)
                    _items.Add(item);
            }
        }



		/// <summary>
		/// Reads the id attribute (default -1) and the name attribute (default empty), then builds
		/// one child per mapItemGroup, mapLayer or mixin element, ignoring elements with any other
		/// name.
		/// </summary>
		public MapItemGroup(XmlElement element, Map map, MapItemGroup parentGroup, Stream additionalDataStream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
			: this(-1, null, map, parentGroup) {

			_key = XmlTools.ParseIntAttribute(element, "id", -1);
			_name = XmlTools.GetStringAttribute(element, "name", "");

			_items.Clear();

			foreach (XmlElement el in element.ChildNodes) {
				switch (el.Name) {
					case "mapItemGroup":
						_items.Add(new MapItemGroup(el, map, this, additionalDataStream, keyRewriteTable, progressCallback, pathQueue));
						break;
					case "mapLayer":
						MapLayer layer = new MapLayer(el, map, this, additionalDataStream, keyRewriteTable, progressCallback, pathQueue);
						// As in the first binary constructor, a layer without a Layer goes to the
						// map's RemovedLayers instead of this group.
						if (layer.Layer == null) {
							_map.RemovedLayers.Add(layer);
						} else {
							_items.Add(layer);
						}
						break;
					case "mixin":
						_items.Add(new MapMixin(el, map, this));
						break;
				}
			}
		}


		/// <summary>
		/// Replaces this group in its parent's list with its own children, at the same index and in
		/// the same order, and leaves this group empty; e.g. parent [A, G, B] with G = [x, y]
		/// becomes [A, x, y, B].
		/// </summary>
		public void Ungroup() {
			if (_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			
			Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_UngroupMapGroup");

			try {
				((Layout)_map.Owner).WriteLock(ta);

				// The root check sits inside the try block, so refusing the root group also rolls
				// the transaction back.
				if (_parent == null) {
					throw new InvalidOperationException("Err_CantUngroupRootGroup");
				}

				// Fire events
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);
				// Both groups get the before-event, but only the parent gets an after-event, since
				// this group ends up empty and detached.
				EventHub.FireEvent(ta, _parent, EventHub.EventType.ChildrenChanged, false);

				// Save mementos
				ta.SaveObjectMemento(this);
				ta.SaveObjectMemento(_parent);

				// Change structured
				int index = _parent._items.IndexOf(this);
				// The index is read before the removal, so the first child is inserted exactly
				// where this group was and index++ keeps the rest in order.
				_parent._items.RemoveAt(index);

				foreach (MapItem item in _items) {
					// Each child's memento is saved before SetGroup changes its group, so undo can
					// put it back under this group.
					ta.SaveObjectMemento(item);
					item.SetGroup(_parent);
					_parent._items.Insert(index++, item);
				}
				_items.Clear();

				EventHub.FireEvent(ta, _parent, EventHub.EventType.ChildrenChanged, true);


            }
            catch {
                _map.Owner.RollbackTransaction();
				throw;
			}
            finally {
                // On an exception the transaction is rolled back and the exception rethrown; in
                // both outcomes the finally block still calls CommitTransaction, the same pattern
                // used by every public method here.
                _map.Owner.CommitTransaction();
            }
		}

		/// <summary>
		/// Public entry point that wraps the internal overload in its own transaction and write
		/// lock, using a fresh key from the map.
		/// </summary>
		public IMapLayer AddLayer(ILayer layer, int position) {
			if (_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			
			Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_AddMapLayer");

			try {
				((Layout)_map.Owner).WriteLock(ta);
                return AddLayer(layer, position, _map.CreateMapLayerKey(), ta);
			} catch {
				_map.Owner.RollbackTransaction();
				throw;
			} finally {
				_map.Owner.CommitTransaction();
			}
		}
        
        /// <summary>
        /// Works inside the caller's transaction. Position may run from 0 to the item count
        /// inclusive, where the count appends; e.g. with 3 items, 3 appends and 4 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal IMapLayer AddLayer(ILayer layer, int position, int key, Transaction ta) {

            // Sanity check
            if (position < 0 || position > _items.Count) {
                throw new ArgumentOutOfRangeException();
            }

            // Fire events
            EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, false, key);
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);

            // Save mementos
            ta.SaveObjectMemento(this);

            // Execute operation
            bool wasMapEmpty = !_map.HasLayers() && !_map.HasMixins();

            // Emptiness is tested before the insert, because afterwards the map would already
            // contain this layer; fit-in therefore runs only when this is the first layer or mixin
            // on the map.
            MapLayer mapLayer = new MapLayer(_map, this, key, (Layer)layer);
            _items.Insert(position, mapLayer);

            if (wasMapEmpty) {
                _map.FitInAfterFirstLayer(mapLayer, ta);
            }

            mapLayer.FinishInit(ta);
            // Held once per open instance of the layout, as the map layers of an opened layout are.
            mapLayer.UpdateReferences(_map.Owner.OpenInstances);

            // Fire events
            EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, true, key);
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);


            return mapLayer;
        }

		/// <summary>
		/// All AddMixin overloads end in the four-argument private version. The public ones draw a
		/// new key from the map, while the private key-taking ones let CloneContentsTo reuse an
		/// existing key.
		/// </summary>
		public IMapMixin AddMixin(string metadataKey, int position) {
			return AddMixin(metadataKey, position, false);
		}

        private IMapMixin AddMixin(string metadataKey, int position, int key) {
            return AddMixin(metadataKey, position, false, key);
        }

        public IMapMixin AddMixin(string metadataKey, int position, bool suppressFitIn) {
            return AddMixin(metadataKey, position, suppressFitIn, _map.CreateMapLayerKey());
        }

        /// <summary>
        /// Unlike the internal AddLayer, the position check runs inside the transaction here, so an
        /// out-of-range position rolls it back before the exception propagates.
        /// </summary>
        private IMapMixin AddMixin(string metadataKey, int position, bool suppressFitIn, int key) {
            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            
            Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_AddMapMixin");

            try {
                ((Layout)_map.Owner).WriteLock(ta);

                // Sanity check
                if (position < 0 || position > _items.Count) {
                    throw new ArgumentOutOfRangeException();
                }

                // Fire events
                EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, false, key);
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);

                // Save mementos
                ta.SaveObjectMemento(this);

                // Execute operation
                bool fitInOnFirstData = !suppressFitIn && !_map.HasLayers() && !_map.HasMixins();

                // On an empty map the projection follows the mixin's background map (when it has one), even when
                // suppressFitIn skips the fit-in.
                bool changedProjection = !_map.HasLayers() && !_map.HasMixins();

                // Both flags above are computed before this insert, since afterwards the map is no
                // longer empty.
                MapMixin mapMixin = new MapMixin(key, metadataKey, _map, this);
                _items.Insert(position, mapMixin);

                // When the new mixin's RootGroup is null, neither the projection nor the fit-in is
                // touched.
                if (changedProjection && mapMixin.RootGroup != null) {
                    // The projection is taken from the map that owns the mixin's root group.
                    _map.Projection = ((IMapItem)mapMixin.RootGroup).Map.Projection;
                }
                
                if (fitInOnFirstData && mapMixin.RootGroup != null) {
                    _map.FitInAfterFirstMixin(mapMixin, ta);
                }

                // Fire events
                EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, true, key);
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);

                return mapMixin;
            }
            catch {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Public wrapper that runs the five-argument CreateGroup in its own transaction, using a
        /// new key from the map.
        /// </summary>
        public IMapItemGroup CreateGroup(string name, int startPosition, int count) {
            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_CreateMapGroup");

            try {
                ((Layout)_map.Owner).WriteLock(ta);

                return CreateGroup(_map.CreateMapLayerKey(), name, startPosition, count, ta);
            }
            catch {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Inserts a new group at startPosition and moves the following count items into it,
        /// keeping their order; e.g. [A, B, C, D] with startPosition 1 and count 2 gives [A, G, D]
        /// with G = [B, C]. ta may be null, in which case no memento is saved here.
        /// </summary>
        public IMapItemGroup CreateGroup(int key, string name, int startPosition, int count, Transaction ta) {
            // Sanity check
            if (startPosition < 0 || count < 0 || startPosition + count > _items.Count) {
                // Count 0 is allowed and yields an empty group, and startPosition may equal the
                // item count only when count is 0.
                throw new ArgumentOutOfRangeException();
            }

            // Save mementos
            if (ta != null) {
                ta.SaveObjectMemento(this);
            }

            // Execute operation
            MapItemGroup group = new MapItemGroup(key, name, _map, this);
            _items.Insert(startPosition, group);

            for (int k = 0; k < count; k++) {
                // Index startPosition + 1 is the slot just after the new group; the loop relies on
                // MoveTo_Impl taking each item out of this list, so the next item slides into that
                // same slot.
                _items[startPosition + 1].MoveTo_Impl(group, k, ta);
            }

            // Fire events
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);
            EventHub.FireEvent(ta, group, EventHub.EventType.ChildrenChanged, true);

            return group;
        }


        /// <summary>
        /// Read accessors open an unnamed transaction and hold a read lock only while reading.
        /// </summary>
        public int ItemCount {
            get {
                if (_disposed) {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction(null);

                try {
                    ((Layout)_map.Owner).ReadLock(ta);

                    return _items.Count;
                }
                catch {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public IList<IMapItem> Items {
            get {
                if (_disposed) {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction(null);

                try {
                    ((Layout)_map.Owner).ReadLock(ta);

                    // Returns a fresh list, so callers can change it without affecting the group's
                    // children.
                    List<IMapItem> result = new List<IMapItem>(_items.Count);

                    foreach (MapItem item in _items) {
                        result.Add(item);
                    }

                    return result;
                }
                catch {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public override IMemento CreateMemento() {

            Memento memento = new Memento();

            // ToArray copies the list but not the child objects, so each child's own state needs
            // its own memento, as Ungroup saves for them.
            memento.Items = _items.ToArray();
            memento.Name = _name;
            memento.Parent = _parent;

            return memento;
        }

        public override long GetBaseOffset(int blockCode) {
            throw new NotSupportedException();
        }

		public override void RestoreState(IMemento memento) {
			Memento tMemento = (Memento)memento;

			List<IMapLayer> oldLayers = new List<IMapLayer>();
			// Layers present before and after the restore are collected without going into mixins,
			// and both lists go to UpdateRemovedLayers.
			CollectMapLayers(oldLayers, false);

			_items = new List<MapItem>(tMemento.Items);
			_name = tMemento.Name;
			_parent = tMemento.Parent;

			List<IMapLayer> newLayers = new List<IMapLayer>();
			CollectMapLayers(newLayers, false);
			_map.UpdateRemovedLayers(oldLayers, newLayers);
		}


        /// <summary>
        /// Compares the saved children with the current ones. Items present only in the memento add
        /// +OpenInstances, and items present only now add -OpenInstances; e.g. with 2 open
        /// instances, a layer added since the memento contributes -2.
        /// </summary>
        public override void GetUndoReferenceCountChanges(IMemento memento, Dictionary<String, int> changes) {
            Memento tMemento = (Memento)memento;

            // Deleted items
            foreach (MapItem mapItem in tMemento.Items) {
                if (!_items.Contains(mapItem)) {
                    mapItem.GetUndoReferenceCountChanges(changes, _map.Owner.OpenInstances);
                }
            }

            // Inserted items
            foreach (MapItem mapItem in _items) {
                if (Array.IndexOf(tMemento.Items, mapItem) < 0) {
                    mapItem.GetUndoReferenceCountChanges(changes, -_map.Owner.OpenInstances);
                }
            }
        }

        /// <summary>
        /// Passes the same count down to every child, so a nested group spreads it over all items
        /// below it.
        /// </summary>
        public override void GetUndoReferenceCountChanges(Dictionary<String, int> changes, int count) {
            foreach (MapItem mapItem in _items) {
                mapItem.GetUndoReferenceCountChanges(changes, count);
            }
        }

        /// <summary>
        /// Detaches this group from its parent. Events fire for every layer and mixin anywhere
        /// below it, and each of those layers is registered with the map as removed. Only the
        /// parent's memento is saved, and this group keeps its own children.
        /// </summary>
        public override void Remove() {
            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_RemoveMapItem");

            try {
                ((Layout)_map.Owner).WriteLock(ta);

                if (_parent == null) {
                    throw new InvalidOperationException("Err_CantRemoveRootGroup");
                }

                // Save mementos
                ta.SaveObjectMemento(_parent);

                // Fire events (before)
                List<MapItem> allEffectedMapItems = new List<MapItem>();
                // The descendants are gathered first so the before-events can fire before anything
                // changes; groups end up in the list too but get no event.
                CollectMapItems(allEffectedMapItems);
                foreach (MapItem mapItem in allEffectedMapItems) {
                    if (mapItem is MapLayer) {
                        EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, false, mapItem.Key);
                    }
                    else if (mapItem is MapMixin) {
                        EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, false, mapItem.Key);
                    }
                }

                // Execute operation
                _parent._items.Remove(this);

                // Fire events (after)
                EventHub.FireEvent(ta, _parent, EventHub.EventType.ChildrenChanged, true);
                foreach (MapItem mapItem in allEffectedMapItems) {
                    if (mapItem is MapLayer) {
                        // Each layer below the removed group is handed to the map through
                        // AddRemovedLayer before its after-event fires.
                        _map.AddRemovedLayer((MapLayer)mapItem);
                        EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, true, mapItem.Key);
                    } else if (mapItem is MapMixin) {
                        EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, true, mapItem.Key);
                    }
                }
            }
            catch {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns true, if at least one of the group's items is visible.
        /// You can set a group's Visible property to true, to fix all items.
        /// If you set Visible to false, all items will be invisible.
        /// To get all combinations to work, this slightly inconsistent logic is required.
        /// </summary>
        public override bool Visible {
            get {
                if (_disposed) {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction(null);

                try {
                    ((Layout)_map.Owner).ReadLock(ta);
                    
                    // Returns at the first visible child, so a nested group counts as visible when
                    // any item below it is visible, and an empty group reports false.
                    foreach(MapItem item in _items) {
                        if(item.Visible) return true;
                    }
                    return false;

                }
                catch {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally {
                    _map.Owner.CommitTransaction();
                }
            }
            set {
                if (_disposed) {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = null;
                if (value) {
                    ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_ShowMapLayer");
                } else {
                    ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_HideMapLayer");
                }

                try {
                    ((Layout)_map.Owner).WriteLock(ta);

                    // Each child's own setter runs while this write-locked transaction is open;
                    // for a nested group the value reaches every item below it.
                    foreach (MapItem item in _items) {
                        item.Visible = value;
                    }
                }
                catch {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        public override string Name {
            get {
                if (_disposed) {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction(null);

                try {
                    ((Layout)_map.Owner).ReadLock(ta);

                    return _name;
                }
                catch {
                    _map.Owner.RollbackTransaction();
                    throw;
                }
                finally {
                    _map.Owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Null is accepted; StoreTo writes it as length 0 and CreateXml as an empty attribute, so
        /// after a reload it comes back as the empty string.
        /// </summary>
        public void SetName(string name) {
            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_SetMapGroupName");

            try {
                ((Layout)_map.Owner).WriteLock(ta);

                // Fire events
                EventHub.FireEvent(ta, this, EventHub.EventType.NameChanged, false);

                // Save mementos
                ta.SaveObjectMemento(this);

                // Execute operation
                _name = name;

                // Fire events
                EventHub.FireEvent(ta, this, EventHub.EventType.NameChanged, true);
            }
            catch {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                _map.Owner.CommitTransaction();
            }
        }


        /// <summary>
        /// Sorts every nested group first, each through its own AutoOrder call made while this
        /// transaction is open. It then sorts this list by each item's median layer, firing a
        /// MapItemMoved before-event per item before the sort and an after-event per item after it.
        /// </summary>
        public void AutoOrder() {
            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction("TA_AutoOrder");

            try {
                ((Layout)_map.Owner).WriteLock(ta);

                // Fire events
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);

                // Save mementos
                ta.SaveObjectMemento(this);

                foreach(MapItem item in _items) {
                    if(item is MapItemGroup) {
                        ((MapItemGroup)item).AutoOrder();
                    }
                    EventHub.FireEvent(ta, _map, EventHub.EventType.MapItemMoved, false, item.Key);
                }
                
                // Execute operation
                _items.Sort(new Comparison<MapItem>(MapItemOrderCompare)); 

                // Fire events
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);
                foreach (MapItem item in _items) {
                    EventHub.FireEvent(ta, _map, EventHub.EventType.MapItemMoved, true, item.Key);
                }   
            }
            catch {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Items without a median layer sort first, and two such items compare as equal; otherwise
        /// MapLayer.AutosortCompare decides. List.Sort is not stable, so equal items may swap
        /// places.
        /// </summary>
        private int MapItemOrderCompare(MapItem a, MapItem b) {
            MapLayer medianLayerA = a.MedianLayer;
            MapLayer medianLayerB = b.MedianLayer;

            if (medianLayerA == null) {
                if (medianLayerB == null) {
                    return 0;
                } else {
                    return -1;
                }
            } else {
                if (medianLayerB == null) {
                    return 1;
                } else {
                    return MapLayer.AutosortCompare(medianLayerA, medianLayerB);
                }
            }
        }

        private int MapLayerOrderCompare(IMapLayer a, IMapLayer b) {
            return MapLayer.AutosortCompare((MapLayer)a, (MapLayer)b);
        }

        /// <summary>
        /// Collects every layer below this group, including those inside mixins, sorts them with
        /// AutosortCompare and takes the element at Count / 2; e.g. 4 or 5 sorted layers both give
        /// index 2, and no layers gives null.
        /// </summary>
        internal override MapLayer MedianLayer {
            get {
                List<IMapLayer> layerList = new List<IMapLayer>();
                CollectMapLayers(layerList, true);
                if (layerList.Count == 0) {
                    return null;
                } else {
                    layerList.Sort(new Comparison<IMapLayer>(MapLayerOrderCompare));
                    return layerList[layerList.Count / 2] as MapLayer;
                }
            }
        }

        protected internal override void Dispose() {
            if (_disposed) return;
            // Children are disposed from a copied array, so the loop does not depend on _items
            // staying unchanged while a child is disposed; a second call returns at once.
            MapItem[] liste = _items.ToArray();
            foreach (MapItem item in liste) {
                item.Dispose();
            }
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        protected internal override void DisposeWithoutRevert() {
            if (_disposed) return;
            // No undo command
            MapItem[] liste = _items.ToArray();
            foreach (MapItem item in liste) {
                // Same as Dispose, but each child goes through DisposeWithoutRevert.
                item.DisposeWithoutRevert();
            }
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        internal bool IsDescendantOf(MapItemGroup testGroup) {
            // Walks up the parent chain starting with this group itself, so a group counts as its
            // own descendant.
            MapItemGroup test = this;
            while (test != null) {
                if (test == testGroup) return true;
                test = test._parent;
            }
            return false;
        }

        internal bool HasChild(MapItem child) {
            return _items.IndexOf(child) >= 0;
        }

        /// <summary>
        /// Removes a direct child from this list only; nothing on the item itself is changed here.
        /// </summary>
        internal void RemoveChild(MapItem item, Transaction ta) {
            if (ta != null) {
                ta.SaveObjectMemento(this);
            }

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);

            _items.Remove(item);

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);
        }

        internal void AddChild(MapItem item, int position, Transaction ta) {
            if (ta != null) {
                ta.SaveObjectMemento(this);
            }

            // The position is clamped into 0..Count instead of throwing; e.g. -3 becomes 0, and 10
            // on a 4-item list becomes 4.
            if (position < 0) {
                position = 0;
            }
            if (position > _items.Count) {
                position = _items.Count;
            }

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);

            _items.Insert(position, item);


            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);
        }

        // Used for import.
        internal void SetKey(int newKey) {
            // Only this group's key changes; the children keep theirs.
            _key = newKey;
        }

        internal override bool KeyOkay(int key) {
            // A key is accepted only if neither this group nor any item below it rejects it.
            if (key == _key) return false;
            foreach (MapItem item in _items) {
                if (!item.KeyOkay(key)) return false;
            }
            return true;
        }

        internal override void DeleteData() {
            MapItem[] liste = _items.ToArray();
            foreach (MapItem item in liste) {
                item.DeleteData();
            }
        }

        internal void CollectMapItems(List<MapItem> result) {
            foreach (MapItem item in _items) {
                // Fills the list in pre-order: each item is added before the items inside it, and
                // nested groups are included.
                result.Add(item);
                if (item is MapItemGroup) {
                    ((MapItemGroup)item).CollectMapItems(result);
                }
            }
        }

        internal void CollectMapItemKeys(List<int> miList, bool includeGroups) {
            foreach (MapItem item in _items) {
                if (item is MapItemGroup) {
                    if (includeGroups) {
                        // Group keys are added only when includeGroups is set, but the recursion
                        // into groups happens either way; every non-group item's key is always
                        // added.
                        miList.Add(item.Key);
                    }
                    ((MapItemGroup)item).CollectMapItemKeys(miList, includeGroups);
                }
                else {
                    miList.Add(item.Key);
                }
            }
        }
        
        internal override void CollectMapLayers(List<IMapLayer> result, bool recurseIntoMixins) {
            foreach (MapItem item in _items) {
                item.CollectMapLayers(result, recurseIntoMixins);
            }
        }

        internal override void CollectMapLayers(List<KeyValuePair<MapLayer, MapMixin>> result, MapMixin mixin) {
            foreach (MapItem item in _items) {
                item.CollectMapLayers(result, mixin);
            }
        }

        internal MapLayerGroup MapLayerGroup {
            get {
                return _mapLayerGroup;
            }
        }

        internal void CollectGroups(List<IMapLayerGroup> result) {
            foreach (MapItem item in _items) {
                if (item is MapItemGroup) {
                    // Only direct child groups contribute, not groups nested deeper.
                    result.Add(((MapItemGroup)item).MapLayerGroup);
                }
            }
        }

        internal void CollectMixins(List<String> mixinKeys, bool onlyVisible) {
            foreach (MapItem mapItem in _items) {
                if (mapItem is MapItemGroup) {
                    ((MapItemGroup)mapItem).CollectMixins(mixinKeys, onlyVisible);
                } else if (mapItem is MapMixin) {
                    // With onlyVisible false every mixin's metadata key is added; mixins inside
                    // nested groups are reached through the recursion above.
                    if (mapItem.Visible || !onlyVisible) {
                        mixinKeys.Add(((MapMixin)mapItem).MetadataKey);
                    }
                }
            }
        }

        internal override bool HasLayers() {
            foreach (MapItem item in _items) {
                if (item.HasLayers()) return true;
            }
            return false;
        }

        internal override bool HasMixins() {
            foreach (MapItem item in _items) {
                if (item.HasMixins()) return true;
            }
            return false;
        }

        internal IMapLayer AddLayerRecursive(ILayer l, ref int layersToSkip) {
            for (int k = 0; k < _items.Count; k++) {
                // layersToSkip counts layers in depth-first order, and mixins are not counted. The
                // new layer goes before the item reached when the count hits 0, through the public
                // AddLayer. E.g. in root [L0, G[L1, L2], L3] with 2, L0 brings it to 1, L1 in G
                // brings it to 0, and the layer lands at index 1 of G, before L2.
                if (layersToSkip == 0) {
                    return AddLayer(l, k);
                } else {
                    if (_items[k] is MapItemGroup) {
                        IMapLayer res = ((MapItemGroup)_items[k]).AddLayerRecursive(l, ref layersToSkip);
                        if (res != null) return res;
                    } else if (_items[k] is MapLayer) {
                        layersToSkip--;
                    }
                }
            }
            // Null means the count did not reach 0 before this group's last item, so the caller
            // keeps going; e.g. 3 in the example above ends G's loop at 0 and the root inserts
            // before L3.
            return null;
        }

        /// <summary>
        /// layersToSkip is set to -1 as a signal that the move is done, so the outer recursion
        /// levels stop. As in AddLayerRecursive, the layer goes before the item where the count
        /// reaches 0.
        /// </summary>
        internal void MoveLayerRecursive(MapLayer moveLayer, ref int layersToSkip) {
            for (int k = 0; k < _items.Count; k++) {
                if (layersToSkip == 0) {
                    // Uses the layer's public MoveTo with the same layer counting as
                    // AddLayerRecursive.
                    moveLayer.MoveTo(this, k);
                    layersToSkip = -1;
                    return;
                }
                else {
                    if (_items[k] is MapItemGroup) {
                        ((MapItemGroup)_items[k]).MoveLayerRecursive(moveLayer, ref layersToSkip);
                        // A negative value can only come from a nested call that already moved the
                        // layer.
                        if (layersToSkip < 0) return;
                    }
                    else if (_items[k] is MapLayer) {
                        layersToSkip--;
                    }
                }
            }
        }

        /// <summary>
        /// Counts layers in nested groups too; mixins, and layers inside mixins, are not counted.
        /// </summary>
        internal int LayerCount {
            get {
                int res = 0;
                for (int k = 0; k < _items.Count; k++) {
                    if (_items[k] is MapItemGroup) {
                        res += ((MapItemGroup)_items[k]).LayerCount;
                    }
                    else if (_items[k] is MapLayer) {
                        res++;
                    }
                }
                return res;
            }
        }
        
        /// <summary>
        /// Changes how many consecutive layers of the map's flat MapLayers list this group holds,
        /// by moving layers across its end. Shrinking moves surplus layers, last first, to just
        /// after this group in the parent, so they keep their order. Growing pulls the layers that
        /// follow into the end of this group. It relies on MapLayers using the same depth-first
        /// order as LayerStartIndex.
        /// </summary>
        internal void Resize(int newSize) {
            int cnt = LayerCount;
            int start = LayerStartIndex;
            var layers = _map.MapLayers;
            int oldPos = _parent._items.IndexOf(this);
            if (newSize < cnt) {
                // E.g. a group holding flat layers 3..5 resized to 1 moves layer 5, then layer 4,
                // to parent position oldPos + 1, ending in the order 4, 5 after the group.
                for (int k = cnt - 1; k >= newSize; k--) {
                    ((MapLayer)layers[start + k]).MoveTo(_parent, oldPos + 1);
                }
            }
            else {
                for (int k = cnt; k < newSize; k++) {
                    ((MapLayer)layers[start + k]).MoveTo(this, _items.Count);
                }
            }
        }

        /// <summary>
        /// Flat index of this group's first layer, computed as the parent's start index plus the
        /// layers in the siblings before this group; the root gives 0. E.g. in root [L0, G1[L1,
        /// L2], G2], G2 starts at 3.
        /// </summary>
        internal int LayerStartIndex {
            get {
                int res = 0;
                if (_parent != null) {
                    res = _parent.LayerStartIndex;
                    foreach (MapItem mapItem in _parent._items) {
                        if (mapItem == this) {
                            break;
                        }
                        if (mapItem is MapItemGroup) {
                            res += ((MapItemGroup)mapItem).LayerCount;
                        }
                        else if (mapItem is MapLayer) {
                            res++;
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Moves this group's window over the flat layer list from oldStartIndex to newStartIndex,
        /// keeping its size, by swapping layers across both ends; equal indices move nothing.
        /// </summary>
        internal void Shift(int oldStartIndex, int newStartIndex) {
            var layers = _map.MapLayers;
            int oldPos1 = _parent._items.IndexOf(this);
            int layerCount = LayerCount;
            if (oldStartIndex < newStartIndex) {
                // Moving forward: the group's first layers go out in front of it in the parent, at
                // rising positions so they keep their order, and the same number of layers after
                // its end are appended to it. E.g. a 3-layer group at 2..4 shifted to 4 gives away
                // 2 and 3 and takes in 5 and 6.
                for (int k = oldStartIndex; k < newStartIndex; k++) {
                    ((MapLayer)layers[k]).MoveTo(_parent, oldPos1++);
                }
                for (int k = oldStartIndex + layerCount; k < newStartIndex + layerCount; k++) {
                    ((MapLayer)layers[k]).MoveTo(this, _items.Count);
                }
            }
            else {
                // Moving backward: the group's last layers go out just after it, last first, and
                // the layers before it are inserted at index 0, last first. E.g. a 3-layer group
                // at 4..6 shifted to 2 gives away 6 and 5 and takes in 3 and 2.
                for (int k = oldStartIndex + layerCount - 1; k >= newStartIndex + layerCount; k--) {
                    ((MapLayer)layers[k]).MoveTo(_parent, oldPos1 + 1);
                }
                for (int k = oldStartIndex - 1; k >= newStartIndex; k--) {
                    ((MapLayer)layers[k]).MoveTo(this, 0);
                }
            }
        }

        internal MapItemGroup CreateLayerGroup(int key, string name, int startIndex, int layerCount, Transaction ta) {
            // Wraps layerCount consecutive layers, starting at flat layer index startIndex counted
            // within this group, into a new group, and returns null when the range is out of
            // bounds.
            if (startIndex < 0) return null;

            int layersTotal = LayerCount;
            if (startIndex + layerCount > layersTotal) return null;

            int startMapItemPos = -1;
            int mapItemCount = 0;
            int layersFound = 0;

            for (int k = 0; k < _items.Count; k++) {

                // The range starts at the first item reached once startIndex has dropped to 0; a
                // mixin standing there is included, since mixins count as items but not as layers.
                if (startIndex == 0 && startMapItemPos < 0) {
                    startMapItemPos = k;
                }

                if (startMapItemPos >= 0) {
                    mapItemCount++;
                    if (_items[k] is MapItemGroup) {
                        int c = ((MapItemGroup)_items[k]).LayerCount;
                        // A nested group fully inside the range is taken whole. If the range would
                        // end inside it, the call recurses into it with startIndex already
                        // negative, and that nested call returns null at its first check.
                        if (layersFound + c <= layerCount) {
                            layersFound += c;
                            startIndex -= c;
                        } else {
                            return ((MapItemGroup)_items[k]).CreateLayerGroup(key, name, startIndex, layerCount, ta);
                        }
                    }
                    else if (_items[k] is MapLayer) {
                        layersFound++;
                        startIndex--;
                    }
                    // The loop stops right after the last wanted layer, so a mixin that follows it
                    // stays outside the new group. E.g. in [L0, L1, G[L2, L3], L4], startIndex 1
                    // with layerCount 3 wraps items 1..2 into [L0, new[L1, G], L4].
                    if (layersFound == layerCount) {
                        break;
                    }
                }
                else {
                    if (_items[k] is MapItemGroup) {
                        int c = ((MapItemGroup)_items[k]).LayerCount;
                        if (startIndex - c >= 0) {
                            startIndex -= c;
                        } else {
                            // When the range begins inside a nested group, that group builds the
                            // new group itself with the startIndex left over; e.g. startIndex 3 in
                            // the example above reaches G with 1 and wraps L3 inside G.
                            return ((MapItemGroup)_items[k]).CreateLayerGroup(key, name, startIndex, layerCount, ta);
                        }
                    }
                    else if (_items[k] is MapLayer) {
                        startIndex--;
                    }
                    if (layersFound == layerCount) {
                        break;
                    }
                }
            }

            if (mapItemCount > 0) {
                return CreateGroup(key, name, startMapItemPos, mapItemCount, ta) as MapItemGroup;
            } else {
                return null;
            }
        }

        internal override int GetStorageSize(Dictionary<IBackendRenderer, Object> exportHints) {
            // E.g. a group named "Roads" (5 UTF-8 bytes) with no children needs 12 + 5 = 17 bytes,
            // and each child adds its own size plus 1.
            int result = 12;

            // Overhead for the "key", the string length, and the item count

            if (_name != null) {
                result += Encoding.UTF8.GetByteCount(_name);
            }

            foreach (MapItem mapItem in _items) {
                result += 1 + mapItem.GetStorageSize(exportHints);
            }
            return result;
        }

        internal override int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable, Dictionary<IBackendRenderer, Object> rendererList, LayoutExportCoverage coverage, List<IProjectMember> exportedMembers, ref bool projectDependent) {
        
            // Gives the same byte count as GetStorageSize while letting each child prepare its
            // export data along the way.
            int result = 12;

            // Overhead for the "key", the string length, and the item count

            if (_name != null) {
                result += Encoding.UTF8.GetByteCount(_name);
            }

            foreach (MapItem mapItem in _items) {
                // + 1 for item's type byte
                result += 1 + mapItem.PrepareExport(stream, exportedKeyTable, rendererList, coverage, exportedMembers, ref projectDependent);
            }
            return result;
        }

        internal override void StoreTo(BinaryWriter bw, long offset, bool saveBlocks, Dictionary<IBackendRenderer, Object> exportHints) {
            // Writes exactly what the binary constructors read. itemOffset tracks each child
            // record's distance from this record's first byte, so offset + itemOffset is the
            // child's absolute offset when offset is this record's position. E.g. with a 5-byte
            // name, the first type byte sits at 17 and the child record at offset + 18.
            int itemOffset = 12;

            bw.Write(_key);
            
            // Write "Name" to output stream
            if (_name != null) {
                byte[] nameBytes = Encoding.UTF8.GetBytes(_name); 
                bw.Write(nameBytes.Length);
                bw.Write(nameBytes);
                itemOffset += nameBytes.Length;
            } else {
                // A null name is written as length 0 with no bytes.
                bw.Write(0);
            }

            bw.Write(_items.Count);

            foreach (MapItem mapItem in _items) {
                bw.Write(mapItem.TypeByte);
                itemOffset += 1;

                long before = bw.BaseStream.Position;
                mapItem.StoreTo(bw, offset + itemOffset, saveBlocks, exportHints);
                long after = bw.BaseStream.Position;
                // The child's size is measured from the stream position rather than computed, so
                // it matches whatever the child actually wrote.
                itemOffset += (int)(after - before);
            }
        }

        internal override System.Xml.XmlElement CreateXml(System.Xml.XmlDocument xmlDoc, bool saveBlocks, Dictionary<IBackendRenderer, Object> rendererHints) {
            // Produces the element shape that the XML constructor reads back.
            XmlElement element = xmlDoc.CreateElement("mapItemGroup");
            element.SetAttribute("id", XmlTools.Format(_key));
            element.SetAttribute("name", (_name == null) ? "" : _name);

            foreach (MapItem mapItem in _items) {
                element.AppendChild(mapItem.CreateXml(xmlDoc, saveBlocks, rendererHints));
            }

            return element;
        }

        /// <summary>
        /// 0 is the type byte the binary constructors read as a nested group.
        /// </summary>
        internal override byte TypeByte {
            get {
                return 0;
            }
        }

        /// <summary>
        /// Appends copies of this group's children to destinationGroup, recursing into nested
        /// groups and copying each item's visibility. The work runs in a transaction of the
        /// destination's layout, and CreateGroup, AddMixin and the nested CloneContentsTo call
        /// StartAndGetTransaction again while that transaction is open.
        /// </summary>
        public void CloneContentsTo(IMapItemGroup destinationGroup) {

            if (_disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            MapItemGroup destGroup = (MapItemGroup)destinationGroup;

            if (destGroup._disposed) {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = ((Layout)destGroup._map.Owner).StartAndGetTransaction("TA_CloneMapGroup");

            try {
                ((Layout)destGroup._map.Owner).WriteLock(ta);

                // Cloning into a group below this one is rejected, but cloning into this group
                // itself is allowed; the snapshot list below keeps the loop from visiting the new
                // copies.
                if (destGroup.IsDescendantOf(this) && destGroup != this) {
                    throw new ArgumentException("Err_CantCloneToSubgroup");
                }

                // Save mementos
                ta.SaveObjectMemento(destGroup);

                // Execute operation
                List<MapItem> originalMapItemList = new List<MapItem>(_items);

                // An empty root destination keeps the source keys: the root takes this group's
                // key, and direct child groups and mixins keep theirs, while layers get the flag
                // through CloneTo. In the recursive call the destination is the new subgroup, not
                // the root, so deeper groups and mixins get fresh keys.
                bool destRestrained = destGroup == destGroup.Map.RootGroup && destGroup.ItemCount == 0;

                if (destRestrained)	destGroup._key = _key;

                foreach (MapItem mapItem in originalMapItemList) {
                    if (mapItem is MapItemGroup) {
                        // Count 0 makes an empty group appended at the end, which the recursive
                        // call then fills.
                        IMapItemGroup newGroup = destGroup.CreateGroup(mapItem.Name, destGroup.ItemCount, 0);
                        if (destRestrained) {
                            ((MapItemGroup)newGroup)._key = mapItem.Key;
                        }

                        ((MapItemGroup)mapItem).CloneContentsTo(newGroup);

                        ((IMapItem)newGroup).Visible = mapItem.Visible;
                    }
                    else if (mapItem is MapMixin) {
                        IMapMixin newMixin;
                        if (destRestrained) {
                            newMixin = destGroup.AddMixin(((MapMixin)mapItem).MetadataKey, destGroup.ItemCount, mapItem.Key);
                        } else {
                            newMixin = destGroup.AddMixin(((MapMixin)mapItem).MetadataKey, destGroup.ItemCount);
                        }
                        ((IMapItem)newMixin).Visible = mapItem.Visible;
                    }
                    else {
                        // Anything that is neither a group nor a mixin is cast to MapLayer here.
                        IMapLayer newLayer = ((MapLayer)mapItem).CloneTo(destGroup, destRestrained);
                        ((IMapItem)newLayer).Visible = mapItem.Visible;
                    }
                }
            }
            catch {
                destGroup._map.Owner.RollbackTransaction();
                throw;
            }
            finally {
                destGroup._map.Owner.CommitTransaction();
            }
        }

        internal IMapLayer InsertLayerAtOptimalPosition(Layer layer) {
            // Searches backwards from the last item and tries nested groups first. The layer goes
            // right after the last non-group item whose median layer AutosortCompare ranks at or
            // before it, and the result is null if no such item exists anywhere below this group.
            for (int k = _items.Count - 1; k >= 0; k--) {
                MapItem item = _items[k];
                if (item is MapItemGroup) {
                    IMapLayer res = ((MapItemGroup)item).InsertLayerAtOptimalPosition(layer);
                    if (res != null) {
                        return res;
                    }
                } else {
                    MapLayer l = item.MedianLayer;
                    int comp = MapLayer.AutosortCompare(l, layer);
                    if (comp <= 0) {
                        return AddLayer(layer, k + 1);
                    }
                }
            }
            return null;
        }

        internal IMapMixin InsertMixinAtOptimalPosition(string mixinKey, MapLayer medianLayer) {
            // Same backward search as InsertLayerAtOptimalPosition, but it compares each item
            // against the given median layer and inserts the mixin with a new key.
            for (int k = _items.Count - 1; k >= 0; k--) {
                MapItem item = _items[k];
                if (item is MapItemGroup) {
                    IMapMixin res = ((MapItemGroup)item).InsertMixinAtOptimalPosition(mixinKey, medianLayer);
                    if (res != null) {
                        return res;
                    }
                } else {
                    MapLayer l = item.MedianLayer;
                    int comp = MapLayer.AutosortCompare(l, medianLayer);
                    if (comp <= 0) {
                        return AddMixin(mixinKey, k + 1);
                    }
                }
            }
            return null;
        }

        internal override ushort GetMinimumVersion(bool branchIntoLayers, bool forExport) {
            // Starts from this fixed floor and raises it to the highest value any child reports.
            ushort minimumVersion = 0x0B00;

            foreach(MapItem item in _items) {
                minimumVersion = Math.Max(minimumVersion, item.GetMinimumVersion(branchIntoLayers, forExport));
            }

            return minimumVersion;
        }


        internal override IEnumerable<MapLayer> GetLegendMapLayerList(List<Int32> activeItems) {
            
            // Yields nothing when no child is visible. As an iterator, this check and the walk
            // from the last child to the first run only when the caller enumerates the result.
            if(Visible) {
                // render map layer items down to top so that we can easily check if a type has already been added to the legend 
                for (int k = _items.Count - 1; k >= 0; k--) {
                    MapItem item = _items[k];

                    foreach (MapLayer layer in item.GetLegendMapLayerList(activeItems)) {
                        yield return layer;
                    }
                }
            }
        }

        internal override void CollectMapItemsWithoutLegendEntry(List<MapItem> itemList) {
            foreach (MapItem mapItem in _items) {
                mapItem.CollectMapItemsWithoutLegendEntry(itemList);
            }
        }

        internal override void RemoveThisAndChildren(List<int> list) {
            base.RemoveThisAndChildren(list);
            foreach (MapItem mapItem in _items) {
                mapItem.RemoveThisAndChildren(list);
            }            
        }

        internal override MapItem GetItemByKey(int mapItemKey) {
            // Depth-first search that returns this group, or the first match found below it, or
            // null.
            if (Key == mapItemKey) {
                return this;
            }

            foreach (MapItem item in _items) {
                MapItem outerGroup = item.GetItemByKey(mapItemKey);

                if (outerGroup != null) {
                    return outerGroup;
                }
            }
            return null;
        }

        internal override void ReadLockLayers(Transaction ta, MapLayer[] mapLayerList, FutureCancelCallback cancelled) {
            foreach (MapItem mapItem in _items) {
                // The cancel callback is checked before each child, and the loop stops as soon as
                // it returns true.
                if (cancelled()) return;
                mapItem.ReadLockLayers(ta, mapLayerList, cancelled);
            }
        }

        /// <summary>
        /// Gives -1 when the item is not a direct child.
        /// </summary>
        internal int GetPosition(MapItem mapItem) {
            return _items.IndexOf(mapItem);
        }

        internal override bool DrawEmpty {
            get {
                // True only if every child reports DrawEmpty, so an empty group reports true.
                foreach (var i in _items) {
                    if (!i.DrawEmpty) return false;
                }
                return true;
            }
        }
        #region HelpLinkGUI
        internal override void UpdateLanguage(string languageCode) {
            _map.Owner.WriteLock();

            // Looks up the translation under "MapItemName_" followed by this group's key, passing
            // the current name as the last argument, and then updates every child the same way.
            _name = ((MetadataDictionary)_map.Owner.Metadata).GetTranslation("MapItemName_" + _key, languageCode, _name);

            foreach(MapItem item in _items) {
                item.UpdateLanguage(languageCode);
            }
        }
        #endregion

    

        public override string Skin  {
            get {
                // The getter always gives null; the setter passes the value to every child without
                // opening a transaction of its own.
                return null;
            }
            set {
                foreach (MapItem item in _items) {
                    item.Skin = value;
                }
            }
        }

        private string _name;

        /// <summary>
        /// Index order here is the depth-first order in which LayerStartIndex, LayerCount and the
        /// recursive helpers count layers.
        /// </summary>
        private List<MapItem> _items;
        
        /// <summary>
        /// Created once in the constructor; exposed through MapLayerGroup and gathered by a
        /// parent's CollectGroups.
        /// </summary>
        private MapLayerGroup _mapLayerGroup;

        /// <summary>
        /// Snapshot written by CreateMemento and applied by RestoreState; it holds the child
        /// references, name and parent.
        /// </summary>
        private class Memento : IMemento {
            public String Name;
            public MapItem[] Items;
            public MapItemGroup Parent;

            public Int32 MemorySize {
                get {
                    // Rough size estimate: 16 bytes base, 2 bytes per name character and 4 per
                    // item reference.
                    Int32 result = 16;
                    if (Name != null) result += 2 * Name.Length;
                    result += 4 * Items.Length;
                    return result;
                }
            }
        }
    }
}
