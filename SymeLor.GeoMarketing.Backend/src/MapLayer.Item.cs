/*
 * Makes a map layer a leaf of the map item tree: its name is the underlying layer's, tree walks
 * add the layer itself, and legend, lock, version and emptiness queries answer for this one layer.
 * Removal runs in a named layout transaction, saves the parent's memento before detaching and
 * leaves the layer with the map for undo. CreateXml writes the settings, data block references,
 * quickinfo lines and renderers as a "mapLayer" element, optionally saving the blocks it names
 * with the layout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The map-item part of a map layer: its place in the layer tree, its name, removal and its
	/// XML form (read back by the XML constructor).
	/// </summary>
	public partial class MapLayer
	{
		/// <summary>
		/// The name of the layer shown.
		/// </summary>
		public override string Name
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().FullName);
				// Null when no layer is attached.
				return _layer != null ? _layer.Name : null;
			}
		}

		public override void Remove()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			Layout layout = (Layout)_map.Owner;
			Transaction ta = layout.StartAndGetTransaction("TA_RemoveMapLayer");
			try
			{
				layout.WriteLock(ta);
				// The change is announced as a pair, false before the edit and true after it, both
				// carrying this layer's key.
				EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, false, _key);
				// The parent's memento has to be saved before RemoveChild, so that undo can
				// restore its child list as it was.
				ta.SaveObjectMemento(_parent);
				_parent.RemoveChild(this, ta);
				// The removed layer is kept by the map, so undo can bring back its data.
				_map.AddRemovedLayer(this);
				EventHub.FireEvent(ta, _map, EventHub.EventType.MapLayersChanged, true, _key);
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

		internal override void CollectMapLayers(List<IMapLayer> result, bool recurseIntoMixins)
		{
			// A leaf adds only itself; recurseIntoMixins has nothing to act on here.
			result.Add(this);
		}

		internal override void CollectMapLayers(List<KeyValuePair<MapLayer, MapMixin>> result, MapMixin mixin)
		{
			result.Add(new KeyValuePair<MapLayer, MapMixin>(this, mixin));
		}

		internal override bool KeyOkay(int key)
		{
			// A key is usable unless it is this layer's own key.
			return key != _key;
		}

		internal override bool HasLayers()
		{
			return true;
		}

		internal override bool HasMixins()
		{
			return false;
		}

		internal override MapLayer MedianLayer
		{
			get { return this; }
		}

		internal override IEnumerable<MapLayer> GetLegendMapLayerList(List<int> activeItems)
		{
			// Yields this layer only when it is visible and either no filter list is given or the
			// list holds its key.
			if (_visible && (activeItems == null || activeItems.Contains(_key)))
				yield return this;
		}

		internal override void CollectMapItemsWithoutLegendEntry(List<MapItem> itemList)
		{
			// One connected legend that shows the layer is enough to leave it out; with no
			// connected legends the layer is always added.
			foreach (MapLegendElement leg in _map.ConnectedLegends)
				if (leg.IsMapItemShown(this))
					return;
			itemList.Add(this);
		}

		/// <summary>
		/// Read-locks the layer, when it is one of the listed map layers (all when the list is null).
		/// </summary>
		internal override void ReadLockLayers(Transaction ta, MapLayer[] mapLayerList, FutureCancelCallback cancelled)
		{
			if (_layer == null)
				return;
			if (mapLayerList != null && Array.IndexOf(mapLayerList, this) < 0)
				return;
			_layer.ReadLock(ta, cancelled);
		}

		internal override bool DrawEmpty
		{
			get { return !_visible || _layer == null; }
		}

		/// <summary>
		/// The name is the layer's, which the project translates with its members.
		/// </summary>
		internal override void UpdateLanguage(string languageCode)
		{
		}

		internal override byte TypeByte
		{
			get { return 1; }
		}

		internal override ushort GetMinimumVersion(bool branchIntoLayers, bool forExport)
		{
			// The result is the highest of the base value and the minimum of each renderer, of the
			// label renderer and, with branchIntoLayers, of the layer: no skin and one renderer
			// needing 0xC00 gives 0xC00.
			ushort version = (ushort)(_skin != null ? 0xE00 : 0xB00);
			foreach (IBackendRenderer renderer in _renderers)
				version = Math.Max(version, renderer.GetMinimumVersion(forExport));
			if (_labelRenderer != null)
				version = Math.Max(version, _labelRenderer.GetMinimumVersion(forExport));
			if (branchIntoLayers && _layer != null)
				version = Math.Max(version, _layer.GetMinimumVersion(forExport));
			return version;
		}

		/// <summary>
		/// The "mapLayer" element the XML constructor reads.
		/// </summary>
		internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, Dictionary<IBackendRenderer, object> rendererHints)
		{
			XmlElement element = xmlDoc.CreateElement("mapLayer");
			element.SetAttribute("id", XmlTools.Format(_key));
			// The layer key is read without a null check, so a layer must be attached when
			// writing.
			element.SetAttribute("layerId", _layer.Key);
			element.SetAttribute("visible", XmlTools.Format(_visible));
			// The three fix flags become separate boolean attributes.
			element.SetAttribute("pensFixed", XmlTools.Format((_fixFlags & FixFlags.PensLayoutFixed) != 0));
			element.SetAttribute("symbolsFixed", XmlTools.Format((_fixFlags & FixFlags.SymbolsLayoutFixed) != 0));
			element.SetAttribute("fontsFixed", XmlTools.Format((_fixFlags & FixFlags.FontsLayoutFixed) != 0));
			element.SetAttribute("labelsOnTop", XmlTools.Format(_labelsOnTop));
			if (_skin != null)
				element.SetAttribute("skin", _skin.ID);

			element.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "objectVisibility", _hiddenOffset));
			element.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "anchorPoints", _anchorOffset));
			// The blocks the elements name are saved with the layout, as StoreTo does, else closing it reverts them.
			if (saveBlocks && _hiddenOffset >= 0)
				((Project)_map.Owner.Project).Save(_hiddenOffset, _map.Owner.Key);
			if (saveBlocks && _anchorOffset >= 0)
				((Project)_map.Owner.Project).Save(_anchorOffset, _map.Owner.Key);
			element.AppendChild(XmlTools.CreateScaleBoundsElement(xmlDoc, "scaleBounds", _scaleBounds));

			// The quickinfo element is always written, empty when there are no lines; a missing
			// prefix or suffix is written as an empty string.
			XmlElement quickinfo = xmlDoc.CreateElement("quickinfo");
			if (_quickinfo != null)
			{
				foreach (QuickinfoLine line in _quickinfo)
				{
					XmlElement lineElement = xmlDoc.CreateElement("quickinfoLine");
					lineElement.SetAttribute("columnId", XmlTools.Format(line.ColumnID));
					lineElement.SetAttribute("prefix", line.Prefix ?? "");
					lineElement.SetAttribute("suffix", line.Suffix ?? "");
					quickinfo.AppendChild(lineElement);
				}
			}
			element.AppendChild(quickinfo);

			XmlElement renderers = xmlDoc.CreateElement("renderers");
			// Renderers are written in list order, so the active one stays first; each takes its
			// hint from rendererHints, if any.
			foreach (IBackendRenderer renderer in _renderers)
				renderers.AppendChild(renderer.CreateXml(xmlDoc, saveBlocks, HintFor(rendererHints, renderer)));
			element.AppendChild(renderers);

			if (_labelRenderer != null)
			{
				// The label renderer sits in its own element, apart from the renderers list, and
				// is left out when there is none.
				XmlElement labelRenderer = xmlDoc.CreateElement("mlLabelRenderer");
				labelRenderer.AppendChild(_labelRenderer.CreateXml(xmlDoc, saveBlocks, HintFor(rendererHints, _labelRenderer)));
				element.AppendChild(labelRenderer);
			}
			return element;
		}

		private static object HintFor(Dictionary<IBackendRenderer, object> hints, IBackendRenderer renderer)
		{
			// No dictionary, or no entry for the renderer, gives a null hint.
			object hint;
			if (hints != null && hints.TryGetValue(renderer, out hint))
				return hint;
			return null;
		}
	}
}
