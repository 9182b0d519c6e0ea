using System;
using System.Collections;
using System.Collections.Generic;
#if !COMPACT_FRAMEWORK
using System.Reflection;
#endif
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Text;

namespace SymeLor.GeoMarketing.Backend
{
	public class MapMixin : MapItem, IMapMixin, IMapItem
	{
		public MapMixin(int key, string metadataKey, Map map, MapItemGroup parent) : this(key, metadataKey, map, parent, true)
		{
		}

		public MapMixin(int key, string metadataKey, Map map, MapItemGroup parent, bool visible)
			: base(key, map, parent)
		{
			_metadataKey = metadataKey;
			_visible = visible;
			EventHub.Register(HandleEvents, this, EventHub.EventType.VisibilityChanged);
			EventHub.Register(HandleBackgroundChanged, EventHub.EventType.BackgroundProjectsChanged);
			EventHub.Register(HandleSkinChanged, EventHub.EventType.SkinChanged);
		}

		public MapMixin(XmlElement element, Map map, MapItemGroup parent)
			: this(-1, null, map, parent)
		{
			_key = XmlTools.ParseIntAttribute(element, "id", -1);
			_visible = XmlTools.ParseBooleanAttribute(element, "visible", true);
			_metadataKey = XmlTools.GetStringAttribute(element, "key", "");
			SetSkin(XmlTools.GetStringAttribute(element, "skin", null));
		}
		#region Events

		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// Invalidation of the map has to be performed if it is visible
			if (_visible && !Deleted)
			{
				// Invalidation of background only and content
				Backend.DrawCache.Invalidate(this, new RectF(float.MinValue, float.MaxValue, float.MaxValue, float.MinValue), true, false);
				Backend.DrawCache.Invalidate(this, new RectF(float.MinValue, float.MaxValue, float.MaxValue, float.MinValue), true, true);

				_map.ManagedPage.AddRedrawRectangle(_map.EffectiveRectangle, true);
			}
		}
		private void HandleBackgroundChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (!postEvent)
				return;

			// Invalidation of the map has to be performed if it is visible
			if (_visible && !Deleted)
			{
				// Invalidation of the map and the legend
				Backend.DrawCache.Invalidate(_map);

				_map.ManagedPage.AddRedrawRectangle(_map.EffectiveRectangle, true);
			}
		}

		private void HandleSkinChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (sender == this || sender == _skin)
				HandleEvents(ta, sender, type, postEvent, args);
		}
		#endregion

		#region Morphers
		string _metadataKey;

		bool _visible;

		public string MetadataKey
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction();
				try
				{
					((Layout) _map.Owner).ReadLock(ta);
					return _metadataKey;
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
		}

		#endregion

		#region Background stuff

		internal Map GetBackgroundMap()
		{
            return GetBackgroundMap((Backend)_map.Owner.Project.Backend, _metadataKey);
		}

        internal static Map GetBackgroundMap(Backend be, string metaKey)
        {
            if (metaKey == null)
                return null;

            foreach (Project p in be.ReferenceProjectsWithOverview)
            {
                Layout l = p.MemberByMetadata("LayoutKey", metaKey) as Layout;
                if (l != null)
                {
                    foreach (ILayoutElement elem in l.Elements)
                    {
                        LayoutElement le = (LayoutElement)elem;
                        if (le is Map)
                        {
                            Map m = (Map)le;
                            if (m.MapLayerCount > 0)
                            {
                                return m;
                            }
                        }
                    }
                }
            }
            return null;
        }

		public IMapItemGroup RootGroup
		{
			get 
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction();
				try
				{
					((Layout) _map.Owner).ReadLock(ta);
					Map m = GetBackgroundMap();
					if (m == null)
						return null;
					return m.RootGroup;
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
		}

		public IProject ProvidingProject
		{
			get 
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction();
				try
				{
					((Layout) _map.Owner).ReadLock(ta);
					Map m = GetBackgroundMap();
					if (m == null)
						return null;
					return m.Owner.Project;
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
		}

		#endregion
		#region IMapItemMembers

		public override string Name
		{
			get
			{
				if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction();
				try
				{
					((Layout) _map.Owner).ReadLock(ta);
					Map m = GetBackgroundMap();
					if (m == null)
						return "["+_metadataKey+"]";
					return m.Owner.Name;
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
		}

		public override void Remove()
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction("TA_RemoveMixin");
			try
			{
				((Layout) _map.Owner).WriteLock(ta);
				EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, false, _key);
				EventHub.FireEvent(ta, _parent, EventHub.EventType.ChildrenChanged, false, _key);

				ta.SaveObjectMemento(this);

				_parent.RemoveChild(this, ta);

				EventHub.FireEvent(ta, _map, EventHub.EventType.MapMixinsChanged, true, _key);
				EventHub.FireEvent(ta, _parent, EventHub.EventType.ChildrenChanged, true, _key);
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		public override bool Visible
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction();
				try
				{
					((Layout) _map.Owner).ReadLock(ta);
					return _visible;
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = ((Layout) _map.Owner).StartAndGetTransaction("TA_SetMixinVisible");
				try
				{
					((Layout) _map.Owner).WriteLock(ta);

					// Trigger event for saving state - 'visibility' is a complex property !
					EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityChanged, false);

					ta.SaveObjectMemento(this);
					_visible = value;

					// Trigger event again to take further action !
					EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityChanged, true);
				}
				catch
				{
					_map.Owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_map.Owner.CommitTransaction();
				}
			}
		}

		#endregion
		#region UndoMemento

		class Memento : IMemento
		{
			public string MetadataKey;
			public bool Visible;
			public MapItemGroup Parent;
            public MapSkin Skin;
            public int MemorySize
            {
                get
                {
                    int size = 16;  // parent reference + one byte alignment + bool
                    if (MetadataKey != null)
                        size += 2 * MetadataKey.Length;
                    return size;
                }
            }
		}

		#endregion
		#region IUndoMember

		public override IMemento CreateMemento()
		{
            Memento res = new Memento();
            res.MetadataKey = _metadataKey;
            res.Visible = _visible;
            res.Parent = _parent;
            res.Skin = _skin;
            return res;
		}

		public override void RestoreState(IMemento memento)
		{
			Memento m = (Memento) memento;
            _metadataKey = m.MetadataKey;
            _visible = m.Visible;
            _parent = m.Parent;
            _skin = m.Skin;
		}

		public override void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
		{
		}

		public override long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}

        public void ExtractObjectsTo(ILayer targetLayer, RECTANGLE pixelRect, LayoutDisplayContext ldc)
        {
            Map bm = GetBackgroundMap();
            if (bm == null)
                return;

            IList maplayers = bm.MapLayers;
            float scale = _map.Scale / _map.BackgroundScaleFactor;
            foreach (MapLayer ml in maplayers)
            {
                if (ml.Layer.Type == targetLayer.Type && ml.CurrentlyVisible(scale))
                {
                    UserLayerView ulv = (UserLayerView)ml.Layer.CurrentUserView;
                    ulv.ClearSelection(-3);

                    ml.SelectWithRectangle(pixelRect, ldc, false, this);

                    ml.Layer.CopySelectedObjectsTo(targetLayer, ml);
                    ulv.ClearSelection(-3);
                }
            }
        }
        #endregion

        #region Disposal

		~MapMixin()
		{
			if (!_disposed)
				Dispose();
		}

		protected override internal void Dispose()
		{
			if (_disposed)
				return;

			EventHub.DeregisterAllForListener(this);

            GC.SuppressFinalize(this);
			_disposed = true;
		}

        protected override internal void DisposeWithoutRevert()
        {
            Dispose();
        }


        #endregion
        #region Member finding
        internal override void CollectMapLayers(List<IMapLayer> result, bool recurseIntoMixins)
        {
            if (recurseIntoMixins && _visible)
            {
                Map m = GetBackgroundMap();
                if (m == null)
                    return;
                ((MapItemGroup)m.RootGroup).CollectMapLayers(result, recurseIntoMixins);
            }
        }

        internal override void CollectMapLayers(List<KeyValuePair<MapLayer, MapMixin>> result, MapMixin mixin)
        {
            if (_visible)
            {
                Map m = GetBackgroundMap();
                if (m == null)
                    return;
                if (mixin == null)
                    ((MapItemGroup)m.RootGroup).CollectMapLayers(result, this);
                else
                    ((MapItemGroup)m.RootGroup).CollectMapLayers(result, mixin);
            }
        }
        #endregion
        internal override bool KeyOkay(int key)
        {
            return key != _key;
        }

        internal override void DeleteData()
        {
        }

		internal override bool HasLayers()
		{
			return false;
		}

		internal override bool HasMixins()
		{
			return true;
		}

		internal override MapLayer MedianLayer
		{
			get
			{
                MapItemGroup root = this.RootGroup as MapItemGroup;
                if (root == null)
                    return null;
                return root.MedianLayer;
			}
		}

		internal override int GetStorageSize(Dictionary<IBackendRenderer, object> exportHints)
		{
            int size = 9;	// key, key length, visible
            if (_metadataKey != null)
                size += Encoding.UTF8.GetByteCount(_metadataKey);
            return size;
		}

		internal override int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable, Dictionary<IBackendRenderer, object> rendererList, 
			LayoutExportCoverage coverage, List<IProjectMember> exportedMembers, ref bool projectDependent)
		{
            return GetStorageSize(rendererList);
		}

		internal override void StoreTo(BinaryWriter bw, long offset, bool saveBlocks, Dictionary<IBackendRenderer, object> exportHints)
		{
			bw.Write(_key);
            if (_metadataKey != null)
            {
                byte[] keyBytes = Encoding.UTF8.GetBytes(_metadataKey);
                bw.Write(keyBytes.Length);
                bw.Write(keyBytes);
            }
            else
                bw.Write((int)0);
			if (_visible)
				bw.Write((byte) 1);
			else
				bw.Write((byte) 0);
		}

		internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, Dictionary<IBackendRenderer, object> rendererHints)
		{
			XmlElement xmlElem = xmlDoc.CreateElement("mixin");
			xmlElem.SetAttribute("id", XmlTools.Format(_key));
			xmlElem.SetAttribute("visible", XmlTools.Format(_visible));
			xmlElem.SetAttribute("key", _metadataKey);
            if (_skin != null)
                xmlElem.SetAttribute("skin", _skin.ID);
			return xmlElem;
		}

		internal override byte TypeByte
		{
			get { return (byte) Backend.DatabaseObjectType.MapItemMixin; }
		}

		internal override ushort GetMinimumVersion(bool branchIntoLayers, bool forExport)
		{
            if (_skin != null)
                return (ushort)0xE00;

			return (ushort)0xB00;
		}

        internal override IEnumerable<MapLayer> GetLegendMapLayerList(List<int> activeItems)
		{
            if (Visible)
            {
                Dictionary<string, bool> usedKeys = new Dictionary<string, bool>();
                float maxScale = _map.Scale / _map.BackgroundScaleFactor;

                foreach (MapLayer ml in _map.MapLayers)
                    if (ml.CurrentlyVisible(maxScale) && ml.Layer.Metadata.ContainsKey("LayerKey"))
                        usedKeys[ml.Layer.Metadata["LayerKey"]] = true;

                if (activeItems == null || activeItems.Contains(Key))
                {
                    Map background = GetBackgroundMap();
                    if (background != null)
                        foreach (MapLayer ml in background.GetLegendMapLayerList(null))
                            if (!(ml.Layer.Metadata.ContainsKey("LayerKey") && usedKeys.ContainsKey(ml.Layer.Metadata["LayerKey"])))
                                yield return ml;
                }
            }
		}

        internal override void CollectMapItemsWithoutLegendEntry(List<MapItem> itemList)
        {
            Map background = GetBackgroundMap();
            if (background == null)
                return;

            if (! background.Owner.Metadata.ContainsKey("LayoutLegendDefault"))
                return;
            if (! background.Owner.Metadata["LayoutLegendDefault"].Equals("true"))
                return;

            foreach (MapLegendElement leg in _map.ConnectedLegends)
                if (leg.IsMapItemShown(this))
                    return;

            itemList.Add(this);
        }

		internal override void ReadLockLayers(Transaction ta, MapLayer[] mapLayerList, FutureCancelCallback cancelled)
		{
			// We don't need the real layers here - only the map layers in the background
			Map bm = GetBackgroundMap();
			if (bm == null)
				return;
			((Layout) bm.Layout).ReadLock(ta, cancelled);
			if (cancelled())
				return;
			bm.ReadLockLayers(ta, mapLayerList, cancelled);
		}

		internal override bool DrawEmpty
		{
			get 
			{
				if (!_visible)
					return true;

				Map bm = GetBackgroundMap();
				if (bm == null)
					return true;

				return ((MapItemGroup)bm.RootGroup).DrawEmpty;
			}
		}

		internal override void UpdateLanguage(String languageCode)
		{
		}

        internal bool ContainsLayerKey(String key)
        {
            Map bm = GetBackgroundMap();
            if (bm == null)
                return false;

            foreach (MapLayer ml in bm.MapLayers)
            {
                if (ml.Layer != null)
                {
                    Layer l = (Layer)ml.Layer;
                    if (l.Metadata.ContainsKey("LayerKey") && l.Metadata["LayerKey"].Equals(key))
                        return true;
                }
            }
            return false;
        }
    }
}
