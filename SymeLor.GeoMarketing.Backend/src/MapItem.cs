using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// An entry of the layer tree of a map: a map layer, a mixin (the layers of a background
	/// map) or a group of items. Every item has a key unique in its map, a parent group (none for
	/// the root group) and an optional skin. Changes run in transactions of the layout that owns
	/// the map, with mementos for undo.
	/// </summary>
	public abstract class MapItem : IMapItem, IUndoSubject, IEventSource
	{
		protected int _key;
		protected Map _map;
		protected MapItemGroup _parent;
		protected MapSkin _skin;
		protected bool _disposed;

		protected MapItem(int key, Map map, MapItemGroup parent)
		{
			_key = key;
			_map = map;
			_parent = parent;
		}

		#region IMapItem
		public int Key
		{
			get { return _key; }
		}

		public IMap Map
		{
			get { return _map; }
		}

		public IMapItemGroup Group
		{
			get { return _parent; }
		}

		public abstract string Name { get; }

		public abstract bool Visible { get; set; }

		public abstract void Remove();

		/// <summary>
		/// Moves the item into the group, at the position.
		/// </summary>
		public void MoveTo(IMapItemGroup group, int position)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			MapItemGroup target = group as MapItemGroup;
			if (target == null || target.Map != _map)
				throw new ArgumentException("Err_InvalidGroup");
			if (_parent == null)
				throw new InvalidOperationException("Err_CantMoveRootGroup");
			MapItemGroup self = this as MapItemGroup;
			if (self != null && target.IsDescendantOf(self))
				throw new InvalidOperationException("Err_CantMoveGroupIntoItself");

			Layout layout = (Layout)_map.Owner;
			Transaction ta = layout.StartAndGetTransaction("TA_MoveMapItem");
			try
			{
				layout.WriteLock(ta);
				EventHub.FireEvent(ta, _map, EventHub.EventType.MapItemMoved, false, _key);
				MoveTo_Impl(target, position, ta);
				EventHub.FireEvent(ta, _map, EventHub.EventType.MapItemMoved, true, _key);
			}
			catch
			{
				layout.RollbackTransaction();
				throw;
			}
			finally
			{
				layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Takes the item out of its group and inserts it into the group at the position (counted
		/// without the item itself when it stays in the same group).
		/// </summary>
		internal void MoveTo_Impl(MapItemGroup group, int position, Transaction ta)
		{
			MapItemGroup oldParent = _parent;
			if (ta != null)
				ta.SaveObjectMemento(this);
			oldParent.RemoveChild(this, ta);
			group.AddChild(this, position, ta);
			_parent = group;
		}
		#endregion

		#region tree
		/// <summary>
		/// Sets the parent group without a transaction (the caller saves the mementos).
		/// </summary>
		internal void SetGroup(MapItemGroup group)
		{
			_parent = group;
		}

		/// <summary>
		/// Is the item no longer part of the tree of its map?
		/// </summary>
		internal bool Deleted
		{
			get
			{
				if (_disposed || _map == null)
					return true;
				MapItem item = this;
				while (item._parent != null)
				{
					if (!item._parent.HasChild(item))
						return true;
					item = item._parent;
				}
				return !object.ReferenceEquals(item, _map.RootGroup);
			}
		}

		/// <summary>
		/// The item with the key in this item's subtree, or null.
		/// </summary>
		internal virtual MapItem GetItemByKey(int mapItemKey)
		{
			return mapItemKey == _key ? this : null;
		}

		/// <summary>
		/// Adds the keys of this item and of the items below it.
		/// </summary>
		internal virtual void RemoveThisAndChildren(List<int> list)
		{
			list.Add(_key);
		}

		internal abstract void CollectMapLayers(List<IMapLayer> result, bool recurseIntoMixins);

		internal abstract void CollectMapLayers(List<KeyValuePair<MapLayer, MapMixin>> result, MapMixin mixin);

		internal abstract bool KeyOkay(int key);

		internal abstract bool HasLayers();

		internal abstract bool HasMixins();

		internal abstract MapLayer MedianLayer { get; }

		internal abstract IEnumerable<MapLayer> GetLegendMapLayerList(List<int> activeItems);

		internal abstract void CollectMapItemsWithoutLegendEntry(List<MapItem> itemList);

		internal abstract void ReadLockLayers(Transaction ta, MapLayer[] mapLayerList, FutureCancelCallback cancelled);

		internal abstract bool DrawEmpty { get; }

		internal abstract void UpdateLanguage(string languageCode);

		internal abstract void DeleteData();
		#endregion

		#region skin
		/// <summary>
		/// The ID of the skin the item is drawn with, or null. Setting an unknown ID removes the
		/// skin.
		/// </summary>
		public virtual string Skin
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().FullName);
				return _skin != null ? _skin.ID : null;
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().FullName);
				Layout layout = (Layout)_map.Owner;
				Transaction ta = layout.StartAndGetTransaction("TA_SetSkin");
				try
				{
					layout.WriteLock(ta);
					EventHub.FireEvent(ta, this, EventHub.EventType.SkinChanged, false);
					ta.SaveObjectMemento(this);
					SetSkin(value);
					EventHub.FireEvent(ta, this, EventHub.EventType.SkinChanged, true);
				}
				catch
				{
					layout.RollbackTransaction();
					throw;
				}
				finally
				{
					layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// The skin object, or null.
		/// </summary>
		internal MapSkin GetSkin()
		{
			return _skin;
		}

		/// <summary>
		/// Sets the skin by its ID from the skins of the backend, without a transaction.
		/// </summary>
		internal void SetSkin(string skinID)
		{
			_skin = null;
			if (String.IsNullOrEmpty(skinID) || _map == null)
				return;
			Backend backend = (Backend)_map.Owner.Project.Backend;
			foreach (MapSkin skin in backend.Skins)
			{
				if (skin.ID == skinID)
				{
					_skin = skin;
					return;
				}
			}
		}
		#endregion

		#region storage
		internal abstract int GetStorageSize(Dictionary<IBackendRenderer, object> exportHints);

		internal abstract int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable, Dictionary<IBackendRenderer, object> rendererList,
			LayoutExportCoverage coverage, List<IProjectMember> exportedMembers, ref bool projectDependent);

		internal abstract void StoreTo(BinaryWriter bw, long offset, bool saveBlocks, Dictionary<IBackendRenderer, object> exportHints);

		internal abstract XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, Dictionary<IBackendRenderer, object> rendererHints);

		/// <summary>
		/// The type code written before the item in the binary form (0 group, 1 layer, 2 mixin).
		/// </summary>
		internal abstract byte TypeByte { get; }

		internal abstract ushort GetMinimumVersion(bool branchIntoLayers, bool forExport);
		#endregion

		#region undo
		public abstract IMemento CreateMemento();

		public abstract void RestoreState(IMemento memento);

		public abstract long GetBaseOffset(int blockCode);

		/// <summary>
		/// Reference count changes of the layers a memento of this item holds.
		/// </summary>
		public virtual void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		/// <summary>
		/// Adds count to the reference counts of the layers below this item.
		/// </summary>
		public abstract void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count);
		#endregion

		#region events
		public object[] ChangePath
		{
			get { return new object[] { _map != null ? _map.Owner : null, _map, this }; }
		}

		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}
		#endregion

		#region disposal
		protected internal abstract void Dispose();

		protected internal abstract void DisposeWithoutRevert();
		#endregion
	}
}
