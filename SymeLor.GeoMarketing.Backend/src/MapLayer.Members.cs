using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The renderer, object visibility, legend, reference and sort members of a map layer.
	/// </summary>
	public partial class MapLayer
	{
		#region Block codes and memento
		/// <summary>
		/// The data blocks of a map layer, as handed to GetBaseOffset and the raw undo data.
		/// </summary>
		internal enum BlockCodes
		{
			VisibilityEnablers = BLOCKCODE_HIDDEN,
			GeoAnchors = BLOCKCODE_ANCHORS
		}

		private class Memento : IMemento
		{
			public bool Visible;
			public IBackendRenderer[] Renderers;
			public IBackendRenderer LabelRenderer;
			public VisibilityScaleBounds ScaleBounds;
			public FixFlags FixFlags;
			public bool LabelsOnTop;
			public QuickinfoLine[] Quickinfo;
			public MapItemGroup Parent;
			public MapSkin Skin;

			public int MemorySize
			{
				get
				{
					// Rough estimate: a fixed overhead plus 4 bytes for each renderer and 16 for
					// each quickinfo line.
					return 64 + 4 * (Renderers != null ? Renderers.Length : 0) + 16 * (Quickinfo != null ? Quickinfo.Length : 0);
				}
			}
		}
		#endregion

		#region Legend data
		private RECTANGLE          _legendRectangle;
		private BrushDescription   _legendBrush;
		private PenDescription     _legendPen;
		private ShadowDescription  _legendShadow;
		private bool               _legendVisible;
		#endregion

		/// <summary>
		/// The layer this map layer shows.
		/// </summary>
		public Layer Layer
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().FullName);
				return _layer;
			}
		}

		ILayer IMapLayer.Layer
		{
			get { return Layer; }
		}

		/// <summary>
		/// The map this layer belongs to.
		/// </summary>
		public new Map Map
		{
			get { return _map; }
		}

		/// <summary>
		/// Shortcut to the backend's draw cache.
		/// </summary>
		private static DrawCache DrawCache
		{
			get { return Backend.DrawCache; }
		}

		#region Renderers
		/// <summary>
		/// The active renderer is the first one in the list; null when the layer has none.
		/// </summary>
		public ILayerRenderer ActiveRenderer
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return (_renderers != null && _renderers.Count > 0) ? _renderers[0] : null;
			}
		}

		/// <summary>
		/// The renderer that draws the labels; null when the layer has no labels.
		/// </summary>
		public ILayerRenderer LabelRenderer
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _labelRenderer;
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_SetLabelRenderer");
				try
				{
					_map.ManagedPage.Layout.WriteLock(ta);
					EventHub.FireEvent(ta, this, EventHub.EventType.LabelRendererChanged, false);
					ta.SaveObjectMemento(this);

					IBackendRenderer rend = (IBackendRenderer)value;
					// A renderer of another layer is copied, as in AddRenderer.
					if (rend != null && rend.MapLayer != this)
						rend = rend.CreateCopy(this);
					if (_labelRenderer != null)
						_removedRenderers.Add(_labelRenderer);
					_labelRenderer = rend;
					if (rend != null)
						rend.InitDependencies();

					EventHub.FireEvent(ta, this, EventHub.EventType.LabelRendererChanged, true);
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

		public ILayerRenderer CreateLabelRenderer(ushort type)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (!FeatureManager.SupportsFeature(((BuiltinLayerRendererType)type).ToString()))
				throw new NotSupportedException();
			return ((Project)_map.Owner.Project).CreateLayerRenderer(type, this);
		}

		public void RemoveRenderer(int index)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_RemoveLayerRenderer");
			try
			{
				_map.ManagedPage.Layout.WriteLock(ta);
				if (index < 0 || index >= _renderers.Count)
					throw new ArgumentOutOfRangeException("index");

				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, false);
				ta.SaveObjectMemento(this);
				// The removed renderer is kept, so undo and write-back still find it.
				_removedRenderers.Add(_renderers[index]);
				_renderers.RemoveAt(index);
				if (index == 0)
					EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, true);
				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, true);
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

		/// <summary>
		/// Makes the renderer at index the active one by moving it to the front of the list.
		/// </summary>
		public void ActivateRenderer(int index)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_ActivateLayerRenderer");
			try
			{
				if (index < 0 || index >= _renderers.Count)
					throw new ArgumentOutOfRangeException("index");
				// The active renderer stays active: nothing is written, so a reading transaction
				// (an export that redraws the tools' state) may ask for it.
				if (index == 0)
					return;
				_map.ManagedPage.Layout.WriteLock(ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, false);
				ta.SaveObjectMemento(this);
				IBackendRenderer rend = _renderers[index];
				_renderers.RemoveAt(index);
				_renderers.Insert(0, rend);
				EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, true);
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

		/// <summary>
		/// Returns the individual renderer of this layer, or null when it has none.
		/// </summary>
		internal IBackendRenderer GetIndividualRenderer()
		{
			foreach (IBackendRenderer rend in _renderers)
			{
				if (rend.Type == (ushort)BuiltinLayerRendererType.IndividualRenderer)
					return rend;
			}
			return null;
		}

		/// <summary>
		/// Drops the renderers whose type the licence does not cover. Only a type that is a licence
		/// key (FeatureNames) is licensed; the individual and label renderers a map layer is made
		/// with are none and stay.
		/// </summary>
		private void RemoveUnlicensedRenderers()
		{
			for (int i = _renderers.Count - 1; i >= 0; --i)
			{
				if (!Licensed(_renderers[i]))
					_renderers.RemoveAt(i);
			}
			if (_labelRenderer != null && !Licensed(_labelRenderer))
				_labelRenderer = null;
		}

		private static bool Licensed(IBackendRenderer renderer)
		{
			string type = ((BuiltinLayerRendererType)renderer.Type).ToString();
			return typeof(FeatureNames).GetField(type) == null || FeatureManager.SupportsFeature(type);
		}

		/// <summary>
		/// Lets the renderers take up their dependencies once the layer sits in the map tree.
		/// </summary>
		internal void FinishInit(Transaction ta)
		{
			foreach (IBackendRenderer rend in _renderers)
				rend.InitDependencies();
			if (_labelRenderer != null)
				_labelRenderer.InitDependencies();
		}

		/// <summary>
		/// Grows the data blocks of this layer and its renderers to the layer's object count.
		/// </summary>
		internal void TestRealloc(Dictionary<string, long> updates)
		{
			foreach (IBackendRenderer rend in _renderers)
				rend.TestRealloc(updates);
			if (_labelRenderer != null)
				_labelRenderer.TestRealloc(updates);
			if (_anchorOffset >= 0)
				TestGeoAnchorRealloc(updates);
		}

		private void TestGeoAnchorRealloc()
		{
			TestGeoAnchorRealloc(new Dictionary<string, long>());
		}
		#endregion

		#region Quickinfo
		public QuickinfoLine[] Quickinfo
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _quickinfo;
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_SetQuickinfo");
				try
				{
					_map.ManagedPage.Layout.WriteLock(ta);
					EventHub.FireEvent(ta, this, EventHub.EventType.QuickinfoChanged, false);
					ta.SaveObjectMemento(this);
					_quickinfo = (value != null) ? (QuickinfoLine[])value.Clone() : new QuickinfoLine[0];
					EventHub.FireEvent(ta, this, EventHub.EventType.QuickinfoChanged, true);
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

		#region Default settings
		const DefaultSaveLoadFlags RENDERER_FLAGS = DefaultSaveLoadFlags.Brushes | DefaultSaveLoadFlags.Pens | DefaultSaveLoadFlags.Symbols | DefaultSaveLoadFlags.Shadow;
		const DefaultSaveLoadFlags LABEL_FLAGS = DefaultSaveLoadFlags.Fonts | DefaultSaveLoadFlags.LabelVisibility | DefaultSaveLoadFlags.LabelPosition;

		/// <summary>
		/// Makes the chosen settings of this map layer the defaults of its layer, so new map
		/// layers of it start with them.
		/// </summary>
		public void SaveDefaultSettings(DefaultSaveLoadFlags what)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _layer.StartAndGetTransaction("TA_SaveDefaultSettings");
			try
			{
				_map.ManagedPage.Layout.ReadLock(ta);
				_layer.WriteLock(ta);
				// an object layer keeps its objects' looks in their layout elements, not in a default renderer,
				// and has no default label renderer
				if (ActiveRenderer is ObjectRenderer)
					((ObjectRenderer)ActiveRenderer).SaveDefaultSettings(what);
				else if ((what & RENDERER_FLAGS) != 0 && ActiveRenderer != null)
					_layer.DefaultRenderer = ActiveRenderer;
				if ((what & LABEL_FLAGS) != 0 && _labelRenderer != null && _layer.Type != LayerType.Object)
					_layer.DefaultLabelRenderer = _labelRenderer;
				if ((what & DefaultSaveLoadFlags.VisibilityBounds) != 0)
					_layer.VisibilityScaleBounds = _scaleBounds;
				if ((what & DefaultSaveLoadFlags.Quickinfo) != 0)
					_layer.DefaultQuickinfo = (QuickinfoLine[])_quickinfo.Clone();
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		/// A setting not among the chosen ones keeps former's value, object by object, in the
		/// renderer of its type that replaced it (the per-object parameter of that setting, set
		/// with the given update flags, if any).
		/// </summary>
		private void KeepUnchosen(IBackendRenderer former, IBackendRenderer renderer, DefaultSaveLoadFlags chosen, DefaultSaveLoadFlags setting, string parameter, params object[] flags)
		{
			if (former == null || former.GetType() != renderer.GetType() || (chosen & setting) != 0)
				return;
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				if (!_layer.IsDeleted_Impl(i))
					renderer.SetParameter(parameter, new object[] { i, former.GetParameter(parameter, i) }.Concat(flags).ToArray());
		}

		/// <summary>
		/// Takes the chosen settings from the defaults of the layer.
		/// </summary>
		public void LoadDefaultSettings(DefaultSaveLoadFlags what)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_LoadDefaultSettings");
			try
			{
				_map.ManagedPage.Layout.WriteLock(ta);
				_layer.ReadLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, false);
				ta.SaveObjectMemento(this);
				if (ActiveRenderer is ObjectRenderer)
					((ObjectRenderer)ActiveRenderer).LoadDefaultSettings(what);
				else if ((what & RENDERER_FLAGS) != 0 && _layer.DefaultRenderer != null && _renderers.Count > 0)
				{
					// The active renderer is replaced: announced as ActivateRenderer does, so the
					// map layer is redrawn and the labels follow the new renderer.
					EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, false);
					IBackendRenderer former = _renderers[0];
					_removedRenderers.Add(former);
					_renderers[0] = ((IBackendRenderer)_layer.DefaultRenderer).CreateCopy(this);
					_renderers[0].InitDependencies();
					// The brushes, pens and symbols not chosen stay as they were, object by object.
					KeepUnchosen(former, _renderers[0], what, DefaultSaveLoadFlags.Brushes, "BRUSH_I");
					KeepUnchosen(former, _renderers[0], what, DefaultSaveLoadFlags.Pens, "PEN_I");
					KeepUnchosen(former, _renderers[0], what, DefaultSaveLoadFlags.Symbols, "SYMBOL_I");
					EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, true);
				}
				if ((what & LABEL_FLAGS) != 0 && _layer.DefaultLabelRenderer != null)
				{
					IBackendRenderer former = _labelRenderer;
					if (_labelRenderer != null)
						_removedRenderers.Add(_labelRenderer);
					_labelRenderer = ((IBackendRenderer)_layer.DefaultLabelRenderer).CreateCopy(this);
					_labelRenderer.InitDependencies();
					// The labels' fonts, visibility and position not chosen stay as they were, object by
					// object (the position without its visibility, which has a setting of its own).
					KeepUnchosen(former, _labelRenderer, what, DefaultSaveLoadFlags.Fonts, "FONTS_I");
					KeepUnchosen(former, _labelRenderer, what, DefaultSaveLoadFlags.LabelPosition, "POSITION_I", LabelPosition.UpdateFlags.All & ~LabelPosition.UpdateFlags.Visibility);
					KeepUnchosen(former, _labelRenderer, what, DefaultSaveLoadFlags.LabelVisibility, "VISIBILITY_I");
				}
				if ((what & DefaultSaveLoadFlags.VisibilityBounds) != 0)
					_scaleBounds = _layer.VisibilityScaleBounds;
				if ((what & DefaultSaveLoadFlags.Quickinfo) != 0)
					_quickinfo = _layer.DefaultQuickinfo;
				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, true);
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

		/// <summary>
		/// Writes the given objects of the layer, as drawn by this map layer, to the stream.
		/// </summary>
		public void SaveObjectsToStream(System.IO.Stream stream, int[] objectKeys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			_layer.SaveObjectsToStream(stream, objectKeys, this, true, _layer.Type);
		}
		#endregion

		#region Object visibility
		/// <summary>
		/// Tells whether the object at the unsorted index is visible. The hidden block holds one
		/// bit per object, set for a hidden one; objects beyond the block are visible.
		/// </summary>
		public bool IsObjectVisible_Impl(int unsortedIndex)
		{
			if (_hiddenOffset < 0 || unsortedIndex < 0 || unsortedIndex >= _hiddenObjCount)
				return true;
			byte b = ((Project)_map.Owner.Project).ReadByte(_hiddenOffset, sizeof_RGX_BlockHeader + unsortedIndex / 8, _map.Owner.Key);
			return (b & (1 << (unsortedIndex % 8))) == 0;
		}

		private static unsafe long sizeof_RGX_BlockHeader
		{
			get { return sizeof(RGX_BlockHeader); }
		}

		/// <summary>
		/// The number of the layer's objects that are visible.
		/// </summary>
		internal int VisibleObjectCount_Impl
		{
			get
			{
				if (_hiddenOffset < 0)
					return _layer.LogicalObjectCount_Impl;
				int count = 0;
				int physical = _layer.PhysicalObjectCount_Impl;
				for (int i = 0; i < physical; ++i)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i) && IsObjectVisible_Impl(i))
						count++;
				}
				return count;
			}
		}

		/// <summary>
		/// Sets the hidden bit of one object; makes room for it first.
		/// </summary>
		private unsafe void SetObjectVisible_Impl(int unsortedIndex, bool visible, Transaction ta)
		{
			if (visible && IsObjectVisible_Impl(unsortedIndex))
				return;
			if (!visible && (_hiddenOffset < 0 || unsortedIndex >= _hiddenObjCount))
				GrowHiddenBlock_Impl(null, false);

			Project p = (Project)_map.Owner.Project;
			long offset = sizeof(RGX_BlockHeader) + unsortedIndex / 8;
			byte b = p.ReadByte(_hiddenOffset, offset, _map.Owner.Key);
			if (visible)
				b &= (byte)~(1 << (unsortedIndex % 8));
			else
				b |= (byte)(1 << (unsortedIndex % 8));
			if (ta != null)
				ta.SaveRawUndoData(this, (int)BlockCodes.VisibilityEnablers, _hiddenOffset, offset, 1);
			p.WriteByte(_hiddenOffset, offset, b, _map.Owner.Key);
		}

		/// <summary>
		/// Makes the hidden block hold one bit for every object. A new layer (no source, hideAll
		/// false) keeps no block, so every object is visible; a source layer's bits are copied.
		/// </summary>
		private unsafe void LoadHiddenObjects_Impl(MapLayer source, bool hideAll)
		{
			// Nothing hidden yet: no block is needed.
			if (source == null && !hideAll && _hiddenOffset < 0)
				return;
			GrowHiddenBlock_Impl(source, hideAll);
		}

		private unsafe void GrowHiddenBlock_Impl(MapLayer source, bool hideAll)
		{
			int physical = _layer.PhysicalObjectCount_Impl;
			byte[] bits = new byte[Math.Max((Math.Max(physical, _hiddenObjCount) + 7) / 8, 8)];
			for (int i = 0; i < bits.Length * 8; ++i)
			{
				bool hidden;
				if (source != null)
					hidden = !source.IsObjectVisible_Impl(i);
				else if (hideAll)
					hidden = true;
				else
					hidden = !IsObjectVisible_Impl(i);
				if (hidden)
					bits[i / 8] |= (byte)(1 << (i % 8));
			}

			Project p = (Project)_map.Owner.Project;
			long size = bits.Length + sizeof(RGX_BlockHeader);
			if (_hiddenOffset >= 0)
				_hiddenOffset = p.ReallocateBlock(_hiddenOffset, size, false);
			else
				_hiddenOffset = p.AllocateBlock(Tools.GetIntKey(_map.Owner.Key), size);
			fixed (byte* bitBase = bits)
			{
				p.WriteFrom(_hiddenOffset, sizeof(RGX_BlockHeader), bitBase, bits.Length, _map.Owner.Key);
			}
			_hiddenObjCount = bits.Length * 8;
		}

		/// <summary>
		/// Shows or hides the object at the sorted index within the given transaction.
		/// </summary>
		internal void SetOneVisible(int sortedIndex, bool visible, Transaction ta)
		{
			int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
			EventHub.ObjectRange range = new EventHub.ObjectRange(unsortedIndex, sortedIndex, _layer.UnsortedIndexToKey_Impl(unsortedIndex));
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, false, range);
			SetObjectVisible_Impl(unsortedIndex, visible, ta);
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, true, range);
		}

		/// <summary>
		/// Hides every object whose key is not in keys and shows the ones that are.
		/// </summary>
		internal void HideAllBut(int[] keys, Transaction ta)
		{
			HashSet<int> shown = new HashSet<int>(keys);
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, false);
			int physical = _layer.PhysicalObjectCount_Impl;
			for (int i = 0; i < physical; ++i)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				SetObjectVisible_Impl(i, shown.Contains(_layer.UnsortedIndexToKey_Impl(i)), ta);
			}
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, true);
		}

		/// <summary>
		/// Tells whether the object is visible. The key -3 asks whether every object is visible.
		/// </summary>
		public bool IsObjectVisible(int objectKey)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(ta);
				_layer.ReadLock(ta);
				if (objectKey == -3)
					return _hiddenOffset < 0 || VisibleObjectCount_Impl == _layer.LogicalObjectCount_Impl;
				return IsObjectVisible_Impl(_layer.GetUnsortedObjectIndex(objectKey));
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

		public bool IsAnyObjectVisible()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(ta);
				_layer.ReadLock(ta);
				int physical = _layer.PhysicalObjectCount_Impl;
				for (int i = 0; i < physical; ++i)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i) && IsObjectVisible_Impl(i))
						return true;
				}
				return false;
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

		/// <summary>
		/// Shows or hides one object. The key -3 shows or hides every object.
		/// </summary>
		public void SetObjectVisible(int objectKey, bool visible)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_SetObjectVisible");
			try
			{
				_map.ManagedPage.Layout.WriteLock(ta);
				_layer.ReadLock(ta);
				// -3: all objects, -2: the selected objects
				if (objectKey == -3 || objectKey == -2)
				{
					UserLayerView view = (UserLayerView)_layer.CurrentUserView;
					EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, false);
					int physical = _layer.PhysicalObjectCount_Impl;
					for (int i = 0; i < physical; ++i)
					{
						if (!_layer.IsDeletedOrGrouped_Impl(i) && (objectKey == -3 || view.IsSelected_Unsorted(i)))
							SetObjectVisible_Impl(i, visible, ta);
					}
					EventHub.FireEvent(ta, this, EventHub.EventType.ObjectVisibilityChanged, true);
				}
				else
				{
					int unsortedIndex = _layer.GetUnsortedObjectIndex(objectKey);
					SetOneVisible(_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), visible, ta);
				}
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
		#endregion

		#region Redraw and references
		/// <summary>
		/// Queues a redraw of the layout rectangle on the map's page, cut to the rectangle the
		/// map is drawn in, and drops what the draw cache holds there for the layer's objects or
		/// (label) its labels. An unbounded rectangle (infinities or float.MinValue/MaxValue)
		/// redraws the whole map.
		/// </summary>
		internal void AddRedrawRectangle(RectF layoutRect, bool label)
		{
			if (_map == null || _map.ManagedPage == null)
				return;
			RECTANGLE mapRect = _map.EffectiveRectangle;
			RectF r = new RectF(
				Math.Max(layoutRect.Left, mapRect.Left),
				Math.Min(layoutRect.Top, mapRect.Top),
				Math.Min(layoutRect.Right, mapRect.Right),
				Math.Max(layoutRect.Bottom, mapRect.Bottom));
			// Nothing of the rectangle lies on the map.
			if (r.Left > r.Right || r.Bottom > r.Top)
				return;
			DrawCache.Invalidate(this, r, true, label);
			_map.ManagedPage.AddRedrawRectangle(r, label);
		}

		/// <summary>
		/// Opens or closes the layer until exactly count references are held, and lets the
		/// renderers follow.
		/// </summary>
		internal void UpdateReferences(int count)
		{
			if (_layer == null)
			{
				_lastRefCount = 0;
				return;
			}
			while (_lastRefCount > count)
			{
				_layer.CloseOnce();
				_lastRefCount--;
			}
			while (_lastRefCount < count)
			{
				_layer.OpenOnce();
				_lastRefCount++;
			}
			foreach (IBackendRenderer rend in _renderers)
				rend.UpdateReferences();
			if (_labelRenderer != null)
				_labelRenderer.UpdateReferences();
		}
		#endregion

		#region Legend
		internal RECTANGLE LegendRectangle
		{
			get { return _legendRectangle; }
			set { _legendRectangle = value; }
		}

		internal BrushDescription LegendBrush
		{
			get { return _legendBrush; }
			set { _legendBrush = value; }
		}

		internal PenDescription LegendPen
		{
			get { return _legendPen; }
			set { _legendPen = value; }
		}

		internal ShadowDescription LegendShadow
		{
			get { return _legendShadow; }
			set { _legendShadow = value; }
		}

		internal bool LegendVisible
		{
			get { return _legendVisible; }
			set { _legendVisible = value; }
		}
		#endregion

		#region Sorting
		/// <summary>
		/// Sets the automatic drawing order: sortKeys are "Domain.Subtype" keys, the first one is
		/// drawn on top.
		/// </summary>
		internal static void SetAutosortOrder(string[] sortKeys)
		{
			Dictionary<string, int> prio = new Dictionary<string, int>();
			for (int i = 0; i < sortKeys.Length; ++i)
			{
				if (!prio.ContainsKey(sortKeys[i]))
					prio[sortKeys[i]] = i;
			}
			LAYER_PRIORITY = prio;
		}

		/// <summary>
		/// The position of the layer in the sort order: its "Domain.Subtype" key, else the
		/// domain's "Other" entry, else the uncategorized entry of its layer type.
		/// </summary>
		private static int GetLayerPriority(Layer layer)
		{
			if (LAYER_PRIORITY == null)
				SetAutosortOrder(AppConfig.LayerOrder);
			if (layer == null)
				return int.MaxValue;

			int result;
			IDictionary<string, string> meta = layer.Metadata;
			if (meta != null && meta.ContainsKey("LayerDomain"))
			{
				string domain = meta["LayerDomain"];
				if (meta.ContainsKey("LayerSubtype") && LAYER_PRIORITY.TryGetValue(domain + "." + meta["LayerSubtype"], out result))
					return result;
				if (LAYER_PRIORITY.TryGetValue(domain + ".Other", out result))
					return result;
			}

			string typeKey;
			switch (layer.Type)
			{
				case LayerType.Point:
					typeKey = "Uncategorized.Point";
					break;
				case LayerType.Line:
					typeKey = "Uncategorized.Line";
					break;
				case LayerType.Polygon:
					typeKey = "Uncategorized.Region";
					break;
				default:
					typeKey = "Uncategorized.Object";
					break;
			}
			if (LAYER_PRIORITY.TryGetValue(typeKey, out result))
				return result;
			return int.MaxValue;
		}

		/// <summary>
		/// Compares two layers by their automatic drawing order: less than zero when a is drawn
		/// below b.
		/// </summary>
		internal static int AutosortCompare(Layer a, Layer b)
		{
			return GetLayerPriority(b).CompareTo(GetLayerPriority(a));
		}

		internal static int AutosortCompare(MapLayer a, MapLayer b)
		{
			return AutosortCompare(a._layer, b._layer);
		}

		internal static int AutosortCompare(MapLayer a, Layer b)
		{
			return AutosortCompare(a == null ? null : a._layer, b);
		}
		#endregion
	}
}
