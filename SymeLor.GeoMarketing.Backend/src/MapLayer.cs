/*
 * Ties one project layer to a map and holds how it is drawn: the renderers, an optional label
 * renderer, visibility and scale bounds, fix flags, quickinfo lines and the offsets of its
 * hidden-object and anchor data blocks. One of three constructors fills the state: from a binary
 * project record, from a fresh Layer with default renderers, or from an XML layout element. Each
 * of them ends by registering event handlers. The handlers turn layer, skin and district-lock
 * events into redraw rectangles. The public members follow a fixed pattern: start a layout
 * transaction, take a read or write lock, roll back on an exception and commit in finally.
 * GetFitRectangle computes the layer's extent in layout space for fitting the map view.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend.Renderers;

#pragma warning disable 414, 169

namespace SymeLor.GeoMarketing.Backend
{
	public partial class MapLayer : MapItem, IMapLayer
	{
		#region Private Members
		/// <summary>
		/// The project layer this map layer shows, looked up by its resource key in every
		/// constructor.
		/// </summary>
		private Layer       _layer;
		private bool        _visible;
		/// <summary>
		/// Drawing renderers in order; when loading from a binary record, only the one at index 0
		/// receives the legend settings.
		/// </summary>
		private List<IBackendRenderer> _renderers;
		private List<IBackendRenderer> _removedRenderers = new List<IBackendRenderer>();
		private IBackendRenderer _labelRenderer;
		/// <summary>
		/// Offset of the hidden-object block, or -1 when the layer has none; the object count
		/// derived from it is kept in _hiddenObjCount.
		/// </summary>
		private long        _hiddenOffset;
		private long        _anchorOffset;
		/// <summary>
		/// Number of object bits in the hidden-object block, -1 without a block, and 0 when block
		/// references cannot be trusted.
		/// </summary>
		private int         _hiddenObjCount;
		/// <summary>
		/// Absolute stream offset this layer was read from; -1 for a layer created from a Layer,
		/// and left at its default by the XML constructor.
		/// </summary>
		private long        _writeBackInternalOffset;
        /// <summary>
        /// A minimum or maximum of 0 means that side is unbounded, as CurrentlyVisible shows.
        /// </summary>
        private VisibilityScaleBounds _scaleBounds;
        private FixFlags            _fixFlags;
        private bool                _labelsOnTop;
        private QuickinfoLine[]     _quickinfo;
        private int                 _lastRefCount;

		const int BLOCKCODE_HIDDEN  = 0;
		const int BLOCKCODE_ANCHORS = 1;

		const float SVG_POLYGON_PRECISION = 0.5f;
        #endregion

        /// <summary>
        /// Plain load from a project record: no extra data stream, no key rewriting and no progress
        /// reporting.
        /// </summary>
        public MapLayer(Map map, MapItemGroup parent, BinaryReader br, long offset)
            : this(map, parent, br, offset, null, null, null)
        {

        }
		#region Static Data
		static Dictionary<string,int> LAYER_PRIORITY;
		#endregion

		#region Constructor ----- for loading from the project file
		/// <summary>
		/// Creates a new MapLayer object by reading data from the BinaryReader br at the specified offset
		/// </summary>
		internal unsafe MapLayer(Map map, MapItemGroup parent, BinaryReader br, long offset, Stream additionalDataStream, Dictionary<int,int> keyRewriteTable, ProgressUpdateCallback progressCallback) :
			base(-1, map, parent) // sorts into position
		{
			// The absolute offset is stored before offset is turned into a delta on the next line.
			_writeBackInternalOffset = offset;
			// offset becomes file offset minus reader position, so offset + Position later gives
			// the absolute file offset; e.g. offset 5000 at position 200 gives 4800, and a
			// renderer starting at position 260 lies at 5060.
			offset -= br.BaseStream.Position;
			_map = map;

			// The record fields are read strictly in stream order: key, layer key, two block
			// offsets, visible byte, four scale floats, fix flags and the labels-on-top flag.
			_key = br.ReadInt32();

			// On paste, the layer key is mapped through the rewrite table; keys missing from the
			// table are kept unchanged.
			int layerKey = br.ReadInt32();
			if (keyRewriteTable != null && keyRewriteTable.ContainsKey(layerKey))
				layerKey = keyRewriteTable[layerKey];

            string layerKeyStr = Tools.CreateResourceKey(ProjectResourceType.Layer, layerKey);
			_layer = (Layer)map.Owner.Project.GetLayer(layerKeyStr);

			_hiddenOffset = br.ReadInt64();
			_anchorOffset = br.ReadInt64();
			_visible = br.ReadByte() != 0;
            _scaleBounds = new VisibilityScaleBounds();
            _scaleBounds.MinimumObjectScale = br.ReadSingle();
            _scaleBounds.MaximumObjectScale = br.ReadSingle();
            _scaleBounds.MinimumLabelScale = br.ReadSingle();
            _scaleBounds.MaximumLabelScale = br.ReadSingle();
            _fixFlags = (FixFlags)br.ReadByte();
            _labelsOnTop = br.ReadBoolean();

			// With an extra data stream the block is copied into the project and gets a new
			// offset; the count is one bit per object, e.g. a block 32 bytes larger than its
			// header gives 256.
			if(_hiddenOffset >= 0)
			{
				if(additionalDataStream != null)
				{
					_hiddenOffset = ((Project)_map.Owner.Project).ImportBlock(additionalDataStream, Tools.GetIntKey(_map.Owner.Key), false);
					_hiddenObjCount = (int)(((Project)_map.Owner.Project).GetBlockSize(_hiddenOffset) - sizeof(RGX_BlockHeader))*8;

					if(progressCallback != null)
						progressCallback();
				}
				else if(((Layout)_map.Layout).BlockReferencesValid)
				{
					_hiddenObjCount = (int)(((Project)_map.Owner.Project).GetBlockSize(_hiddenOffset) - sizeof(RGX_BlockHeader))*8;
				}
				else
				{
					_hiddenObjCount = 0;
				}
			}
			else
				_hiddenObjCount = -1;

			// The anchor block is re-imported only with an extra data stream; otherwise the offset
			// read from the record is kept.
			if(_anchorOffset >= 0 && additionalDataStream != null)
			{
				_anchorOffset = ((Project)_map.Owner.Project).ImportBlock(additionalDataStream, Tools.GetIntKey(_map.Owner.Key), false);

				if(progressCallback != null)
					progressCallback();
			}

			// The legend fields are read even when the flag is false, so the reader stays aligned
			// with the renderer data that follows.
			bool hasLegendSettings = br.ReadBoolean();

			var lgSettings = new LegendSettings();
			lgSettings.Rectangle = new RECTANGLE(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
			int legendID = br.ReadInt32();
			lgSettings.Brush = RGX_BrushDescription.ReadFrom(br).ToBrushDescription();
			lgSettings.Pen = RGX_PenDescription.ReadFrom(br).ToPenDescription();
			lgSettings.Shadow = RGX_ShadowDescription.ReadFrom(br).ToShadowDescription();

			// Renderers the factory returns as null are dropped, so _renderers can end up shorter
			// than this count.
			int renderers = br.ReadInt32();
			_renderers = new List<IBackendRenderer>(renderers);

			for(int i = 0; i < renderers; i++)
			{
				long offs = offset+br.BaseStream.Position;
                // Each renderer reads itself from the stream, starting at its absolute file
                // offset.
                IBackendRenderer rend = RendererFactory.LoadRenderer(this, br, offs, (i == 0) ? lgSettings : null);

                if (rend != null)
                {
                    // Import finishing runs only when a rewrite table is given, and the progress
                    // callback is called once for each finished renderer.
                    if (keyRewriteTable != null)
                    {
                        rend.FinishImport(additionalDataStream, keyRewriteTable); // Tabellen-Inhalte rekonstruieren nach Paste; X-Motif-Konvertierung
                        if (progressCallback != null)
                            progressCallback();
                    }

                    _renderers.Add(rend);
                }
			}

			// A legend element already on the page is connected directly; otherwise the page keeps
			// the settings for this layer.
			if (hasLegendSettings && legendID >= 0)
			{
				MapLegendElement l = (MapLegendElement)_map.ManagedPage.FindElement(legendID);

				if (l != null)
				{
					l.Connect(this, lgSettings);
				}
				else
				{
					_map.ManagedPage.AddLegendSettings(this, lgSettings);
				}
			}

			// The label renderer follows the renderers in the stream and may come back null.
			long labelRendOffs = offset + br.BaseStream.Position;
			_labelRenderer = RendererFactory.LoadRenderer(this, br, labelRendOffs);
            if (keyRewriteTable != null && _labelRenderer != null)
            {
                _labelRenderer.FinishImport(additionalDataStream, keyRewriteTable); // Tabellen-Inhalte rekonstruieren nach Paste; X-Motif-Konvertierung
                if (progressCallback != null)
                    progressCallback();
            }

            // Each quickinfo line holds a column id and two strings, each stored as a
            // length-prefixed UTF-8 byte run; a length of 0 gives an empty string.
            int quickinfoLines = br.ReadInt32();
            _quickinfo = new QuickinfoLine[quickinfoLines];
            for( int i = 0; i < quickinfoLines; ++i )
            {
                _quickinfo[i].ColumnID = br.ReadInt32();
                int len = br.ReadInt32();
                _quickinfo[i].Prefix = Encoding.UTF8.GetString(br.ReadBytes(len));
                len = br.ReadInt32();
                _quickinfo[i].Suffix = Encoding.UTF8.GetString(br.ReadBytes(len));
            }

            // Renderers are filtered by licence before the handlers are registered.
            RemoveUnlicensedRenderers();
			RegisterEvents();
		}

        /// <summary>
        /// Layer-level events are registered for this object, district-lock events for the
        /// underlying layer, and skin changes for every sender; HandleSkinChanged filters them
        /// itself.
        /// </summary>
        void RegisterEvents()
        {
            EventHub.Register(HandleEvents, this, EventHub.EventType.ActiveRendererChanged);
            EventHub.Register(HandleEvents, this, EventHub.EventType.VisibilityChanged);
            EventHub.Register(HandleEvents, this, EventHub.EventType.VisibilityBoundsChanged);
            EventHub.Register(HandleEvents, this, EventHub.EventType.LabelsOnTopChanged);
            EventHub.Register(HandleDistrictLockEvents, _layer, EventHub.EventType.DistrictLocksChanged);
            EventHub.Register(HandleSkinChanged, EventHub.EventType.SkinChanged);
        }

        /// <summary>
        /// Removes every registration that has this object as its listener, covering all six from
        /// RegisterEvents.
        /// </summary>
        void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }
		#endregion
		#region Constructor ----- for creating a new map layer from a layer

		/// <summary>
		/// Creates a new MapLayer basing on the given Layer.
		/// </summary>
		public MapLayer(Map map, MapItemGroup parent, int key, Layer layer) 
			: base(key, map, parent)
		{
			// -1 marks a layer not read from a project record.
			_writeBackInternalOffset = -1;

		    _map = map;
			_key = key;
			_layer = layer;
			_visible = true;

            // Scale bounds and fix flags start from the layer's defaults; labels are drawn below
            // other items.
            _scaleBounds = layer.VisibilityScaleBounds;
            _fixFlags = layer.FixFlags;
            _labelsOnTop = false;

            _renderers = new List<IBackendRenderer>();
			layer.ReadLock();

			// A new map layer has no hidden-object or anchor block yet.
			_hiddenOffset = -1;
			_anchorOffset = -1;
			_hiddenObjCount = -1;

			// Bitmap layers always get the built-in Bitmap renderer. Other layers get a copy of
			// the layer's default renderer bound to this map layer, or else a Centroid renderer
			// seeded with a default brush, pen or symbol according to the geometry type.
			if (_layer.Type == LayerType.Bitmap)
			{
                IBackendRenderer rend = ((Project)layer.Project).CreateLayerRenderer((ushort)BuiltinLayerRendererType.Bitmap, this);
				_renderers.Add(rend);
			}
			else
			{
				if (_layer.DefaultRenderer != null)
				{
                    IBackendRenderer rendCopy = ((IBackendRenderer)_layer.DefaultRenderer).CreateCopy(this);
					_renderers.Add(rendCopy);
				}
				else
				{
                    IBackendRenderer rend = ((Project)layer.Project).CreateLayerRenderer((ushort)BuiltinLayerRendererType.Centroid, this);

					switch (_layer.Type)
					{
						case LayerType.Polygonal:
							rend.SetParameter("BRUSH", -3, BrushDescription.CreateDefault());
							rend.SetParameter("PEN", -3, PenDescription.CreateDefault());
							break;

						case LayerType.Polyline:
							rend.SetParameter("PEN", -3, PenDescription.CreateDefault());
							break;

						case LayerType.Symbol:
							rend.SetParameter("SYMBOL", -3, SymbolDescription.CreateDefault());
							break;
					}

					_renderers.Add(rend);
				}
			}

			// Bitmaps get no label renderer. Other layers copy the default label renderer, or else
			// get an ObjectDescription renderer that shows the layer's ID column.
			_labelRenderer = null;
			if (_layer.Type == LayerType.Bitmap) // no labels for bitmaps
			{
				_labelRenderer = null;
			}
			else if (_layer.DefaultLabelRenderer != null)
			{
                _labelRenderer = ((IBackendRenderer)_layer.DefaultLabelRenderer).CreateCopy(this);
			}
			else
			{
                IBackendRenderer rend = ((Project)layer.Project).CreateLayerRenderer((ushort)BuiltinLayerRendererType.ObjectDescription, this);
				rend.SetParameter("COLUMNS", new int[] { _layer.IDColumn.ColumnID });
				_labelRenderer = rend;
			}

            _quickinfo = _layer.DefaultQuickinfo;

			LoadHiddenObjects_Impl(null, false);
			RegisterEvents();
		}
		#endregion
		#region Constructor ----- for loading from a XML layout file
        public unsafe MapLayer(XmlElement element, Map map, MapItemGroup parent, Stream additionalDataStream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<XPathNavigator> pathQueue) :
			base(-1, map, parent)
		{
			// A missing id attribute gives key -1.
			_key = XmlTools.ParseIntAttribute(element, "id", -1);

			// The key string is rebuilt only when the rewrite table remaps the key; otherwise the
			// attribute string is used as given.
			string layerKeyStr = XmlTools.GetStringAttribute(element, "layerId", "");
			int layerKey = Tools.GetIntKey(layerKeyStr);

			if (keyRewriteTable != null && keyRewriteTable.ContainsKey(layerKey))
			{
				layerKey = keyRewriteTable[layerKey];
                layerKeyStr = Tools.CreateResourceKey(ProjectResourceType.Layer, layerKey);
			}

			_layer = (Layer)_map.Owner.Project.GetLayer(layerKeyStr);
			_visible = XmlTools.ParseBooleanAttribute(element, "visible", true);
            // Fix flags always include GeoFixed; each true attribute adds its layout-fixed flag.
            _fixFlags = FixFlags.GeoFixed;
            if (XmlTools.ParseBooleanAttribute(element, "pensFixed", false))
                _fixFlags |= FixFlags.PensLayoutFixed;
            if (XmlTools.ParseBooleanAttribute(element, "symbolsFixed", false))
                _fixFlags |= FixFlags.SymbolsLayoutFixed;
            if (XmlTools.ParseBooleanAttribute(element, "fontsFixed", false))
                _fixFlags |= FixFlags.FontsLayoutFixed;
            _labelsOnTop = XmlTools.ParseBooleanAttribute(element, "labelsOnTop", false);

			// The block offsets and the hidden-object count follow the same three cases as in the
			// binary constructor.
			_hiddenOffset = XmlTools.GetDataBlockOffset(element,"objectVisibility");
			_anchorOffset = XmlTools.GetDataBlockOffset(element,"anchorPoints");

			if(_hiddenOffset >= 0)
			{
				if(additionalDataStream != null)
				{
					_hiddenOffset = ((Project)_map.Owner.Project).ImportXmlDataBlock(element, "objectVisibility", pathQueue, additionalDataStream, _map.Owner.Key);
					_hiddenObjCount = (int)(((Project)_map.Owner.Project).GetBlockSize(_hiddenOffset) - sizeof(RGX_BlockHeader))*8;

					if(progressCallback != null)
						progressCallback();
				}
				else if(((Layout)_map.Layout).BlockReferencesValid)
				{
					_hiddenObjCount = (int)(((Project)_map.Owner.Project).GetBlockSize(_hiddenOffset) - sizeof(RGX_BlockHeader))*8;
				}
				else
				{
					_hiddenObjCount = 0;
				}
			}
			else
				_hiddenObjCount = -1;

			if(_anchorOffset >= 0 && additionalDataStream != null)
			{
				_anchorOffset = ((Project)_map.Owner.Project).ImportXmlDataBlock(element, "anchorPoints", pathQueue, additionalDataStream, _map.Owner.Key);

				if(progressCallback != null)
					progressCallback();
			}

            // Scale bounds come from the scaleBounds child element.
            _scaleBounds = XmlTools.ParseScaleBoundsElement((XmlElement)element.SelectSingleNode("scaleBounds"));
            List<QuickinfoLine> quickinfos = new List<QuickinfoLine>();
            // Missing attributes default to column -1 and empty prefix and suffix strings.
            foreach( XmlElement infoEl in element.SelectNodes("quickinfo/quickinfoLine") )
            {
                QuickinfoLine info = new QuickinfoLine();
                info.ColumnID = XmlTools.ParseIntAttribute( infoEl, "columnId", -1 );
                info.Prefix = XmlTools.GetStringAttribute( infoEl, "prefix", "" );
                info.Suffix = XmlTools.GetStringAttribute( infoEl, "suffix", "" );
                quickinfos.Add(info);
            }
            _quickinfo = quickinfos.ToArray();

			XmlElement rendererList = (XmlElement)element.SelectSingleNode("renderers");

			_renderers = new List<IBackendRenderer>();
			// Unlike the binary path, import finishing here depends on the extra data stream, and
			// the renderer receives its element and the path queue.
			foreach (XmlElement el in element.SelectNodes("renderers/*"))
			{
				IBackendRenderer rend = RendererFactory.LoadRenderer(this,el);
				if (rend != null)
				{
                    if (additionalDataStream != null)
                    {
                        rend.FinishImport(additionalDataStream, keyRewriteTable, el, pathQueue);
                    }

					_renderers.Add(rend);
				}
			}

			// Without an mlLabelRenderer element the label renderer stays null.
			XmlElement labelRendererEl = (XmlElement)element.SelectSingleNode("mlLabelRenderer/*");
			if (labelRendererEl != null)
			{
				_labelRenderer = RendererFactory.LoadRenderer(this,labelRendererEl);
				if (_labelRenderer != null && additionalDataStream != null)
				{
                    _labelRenderer.FinishImport(additionalDataStream, keyRewriteTable, labelRendererEl, pathQueue);
				}
			}

            // The skin is applied before the licence filter and event registration.
            SetSkin(XmlTools.GetStringAttribute(element, "skin", null));
            RemoveUnlicensedRenderers();
			RegisterEvents();
		}		
        #endregion

		#region Event handling routines

		/// <summary>
		/// Handles event from the Layout and its subordinated objects.
		/// </summary>
		void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// if I'm not visible, don't mind
			if (CurrentlyVisible(_map.Scale) == false)
			{
				// VisibilityChanged fires before and after the change, so hiding a layer is
				// handled by the pre-event and showing it by the post-event; the other call
				// returns here.
				return;
			}

            if (type == EventHub.EventType.LabelsOnTopChanged)
            {
                // The labels-on-top flag changes the drawing order, so the draw cache treats the
                // item as moved.
                DrawCache.ItemMoved(this, true);
            }

			// I'm visible, handle any event like moving and rotating the map
			AddRedrawRectangle(new RectF(float.MinValue, float.MaxValue, float.MaxValue, float.MinValue), false);
			AddRedrawRectangle(new RectF(float.MinValue, float.MaxValue, float.MaxValue, float.MinValue), true);

            // Mixins are invalidated only for visibility events and only when the layer's metadata
            // has a LayerKey entry.
            if (type == EventHub.EventType.VisibilityBoundsChanged || type == EventHub.EventType.VisibilityChanged)
            {
                if (_layer.Metadata.ContainsKey("LayerKey"))
                {
                    _map.InvalidateMixins(_layer.Metadata["LayerKey"]);
                }
            }
        }

        /// <summary>
        /// Acts only when the sender is this layer or its current skin, invalidating both draw
        /// cache variants before queuing a full redraw.
        /// </summary>
        void HandleSkinChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (sender == this || sender == _skin)
            {
                RectF fullRedraw = new RectF(float.MinValue, float.MaxValue, float.MaxValue, float.MinValue);
                DrawCache.Invalidate(this, fullRedraw, false, false);
                DrawCache.Invalidate(this, fullRedraw, false, true);
                AddRedrawRectangle(fullRedraw, false);
                AddRedrawRectangle(fullRedraw, true);
            }
        }

		void HandleDistrictLockEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// if I'm not visible, don't mind
			if (CurrentlyVisible(_map.Scale) == false)
			{
				return;
			}

			// Without an ObjectRange as the first argument there is nothing to redraw.
			if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
				return;

			EventHub.ObjectRange sel = (EventHub.ObjectRange)args[0];

			// The start rectangle is inverted (left int.MaxValue, right int.MinValue), so the
			// first CombineL yields the first object's box.
			RECTANGLE totalDirtyRect = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
			foreach( int uid in sel.UnsortedIndices(_layer) )
			{
				// Each locked object's geographic box is converted to layout coordinates and
				// merged into one dirty rectangle.
				totalDirtyRect = totalDirtyRect.CombineL(_map.GeoToLayout(_layer.GetGeoObjectBox_Unsorted_Impl(uid)));
			}

            // The above loop _may_ lead to a deletion of this map layer...
            if (this.Deleted)
                return;

			// The page is invalidated once with the union, not once per object.
			_map.ManagedPage.AddRedrawRectangle(totalDirtyRect, true);
		}
		#endregion

		/// <summary>
		/// Returns the layout-space extent of the visible objects, optionally narrowed to selected
		/// objects or to keys in keyList. skinItem supplies the map projection and transformation;
		/// fitRectSoFar lets the slow path stop early.
		/// </summary>
		internal RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, RectF fitRectSoFar, int[] keyList)
		{
			Layer layer = (Layer)Layer;
			layer.ReadLock();

			// With no skin item, this layer's own map supplies the projection and transformation.
			if (skinItem == null)
				skinItem = this;

			if (layer.Type == LayerType.Bitmap)
			{
				// do the following and bring about the same result as below
				// (we know it is a raster layer, so we do not have to instantiate
				// geo objects etc. but only deal with the projected bitmap)

				if (keyList != null)
				{
					// The caller's keyList is sorted in place so that Array.BinarySearch can test
					// membership.
					Array.Sort(keyList);
				}

				UserLayerView selection = null;
				if (onlySelected)
				{
					selection = (UserLayerView)layer.CurrentUserView;
				}

				// The inverted infinite rectangle is returned unchanged when no object passes the
				// filters.
				RectF rect = new RectF(
					  float.PositiveInfinity, 
					  float.NegativeInfinity, 
					  float.NegativeInfinity, 
					  float.PositiveInfinity);

				Map skinMap = skinItem.Map as Map;
				IProjection proj = skinMap.Projection;
				Transformation trans = skinMap.Transformation;

				for (int i=0; i < layer.LogicalObjectCount_Impl; ++i)
				{
					// The loop runs in sorted order, but visibility, selection and key checks use
					// the unsorted uid.
					int uid = layer.SortedIndexToUnsortedIndex_Impl(i);

					// if this object is hidden, skip it
					if (IsObjectVisible_Impl(uid) == false)
					{
						continue;
					}

					// if onlySelected=true and this object is not selected, skip it
					if (onlySelected == true && selection.IsSelected_Unsorted(uid) == false)
					{
						continue;
					}
					
					// also respect keyList
					if (keyList != null && Array.BinarySearch(keyList, layer.UnsortedIndexToKey_Impl(uid)) < 0)
					{
						continue;
					}

					// incorporate adjacent geo object into bbox
					RectF r = layer.GetElement(i).GetMapRectangle(proj);
					rect = rect.CombineL(trans.ApplyForward(r, true));
				}

				return rect;
			}

			Map skinMap1 = skinItem.Map as Map;
			IProjection proj1 = skinMap1.Projection;
			Transformation trans1 = skinMap1.Transformation;
			Point cp = skinMap1.CentralPoint;

			RECTANGLE maxDrawOffset = new RECTANGLE();
			// Symbol extents reach past the object coordinates, so the renderer's largest draw
			// offset widens the rectangle.
			if (layer.Type == LayerType.Symbol)
			{
				// very lame: for symbol layers, assemble the render info so that we can get away a best-effort estimate
				maxDrawOffset = ((IBackendRenderer)ActiveRenderer).GetMaxDrawOffset(skinItem, trans1, proj1, cp);

				// be conservative, may include some blank space
				int vrt = System.Math.Max(maxDrawOffset.Top, -maxDrawOffset.Bottom);
				maxDrawOffset.Top = vrt;
				maxDrawOffset.Bottom = -vrt;

				int hrt = System.Math.Max(maxDrawOffset.Right, -maxDrawOffset.Left);
				maxDrawOffset.Left = -hrt;
				maxDrawOffset.Right = hrt;
			}

			// Fast path: with the same projection, no rotation or tilt, no filters and every
			// object visible, the layer's projected bounding box is exact enough.
			if (layer.DefaultProjection.Equals(proj1) &&
				trans1.RotationAngle == 0.0 &&
				trans1.TiltAngle == 0.0 &&
				!onlySelected &&
				keyList == null &&
				this.VisibleObjectCount_Impl == _layer.LogicalObjectCount_Impl)
			{
				// An empty layer gives the same inverted rectangle as an empty scan.
				if (_layer.LogicalObjectCount_Impl == 0)
				{
					return new RectF(
					  float.PositiveInfinity, 
					  float.NegativeInfinity, 
					  float.NegativeInfinity, 
					  float.PositiveInfinity);
				}
				else
				{
					RectF rect = trans1.ApplyForward(layer.ProjectedBoundingBox, true);
					rect.Left += maxDrawOffset.Left;
					rect.Right += maxDrawOffset.Right;
					rect.Top += maxDrawOffset.Top;
					rect.Bottom += maxDrawOffset.Bottom;

					return rect;
				}
			}

            // Rough extent from the layer's geographic box, projected and transformed, plus the
            // draw offset.
            RectF r2 = trans1.ApplyForward(proj1.Project(layer.BoundingBox), true);
			r2.Left += maxDrawOffset.Left;
			r2.Right += maxDrawOffset.Right;
			r2.Top += maxDrawOffset.Top;
			r2.Bottom += maxDrawOffset.Bottom;

			// If the rough extent already fits inside fitRectSoFar, this layer cannot enlarge it,
			// so the costly per-object scan is skipped.
			if (fitRectSoFar.ContainsL(r2))
			{
                // this map layer doesn't enlarge the fit rectangle skinItem - there is a layer above in the chain 
                // that enlarges fit rectangle 
				return r2;
			}
			else
			{
				if (keyList != null)
				{
					Array.Sort(keyList);
				}

				UserLayerView selection = null;
				if (onlySelected)
				{
					selection = (UserLayerView)layer.CurrentUserView;
				}

				RectF rect = new RectF(
					  float.PositiveInfinity, 
					  float.NegativeInfinity, 
					  float.NegativeInfinity, 
					  float.PositiveInfinity);

				// This scan walks physical slots and skips deleted or grouped ones, then applies
				// the same three filters.
				for (int i=0; i < layer.PhysicalObjectCount_Impl; ++i)
				{
					if (layer.IsDeletedOrGrouped_Impl(i))
						continue;

					// if this object is hidden, skip it
					if (IsObjectVisible_Impl(i) == false)
					{
						continue;
					}

					// if onlySelected=true and this object is not selected, skip it
					if (onlySelected == true && selection.IsSelected_Unsorted(i) == false)
					{
						continue;
					}
					
					// also respect keyList
					if (keyList != null && Array.BinarySearch(keyList, layer.UnsortedIndexToKey_Impl(i)) < 0)
					{
						continue;
					}
					// incorporate bbox of the whole geo object into rect
					BoundingBox bb = layer.GetGeoObjectBox_Unsorted_Impl(i);
					// Objects whose transformed box already lies inside the accumulated rectangle
					// cannot enlarge it, so their coordinates are not read.
					if (rect.ContainsL(trans1.ApplyForward(proj1.Project(bb), true)))
					{
						// this geo object's bbox is contained in the fit rectangle --- ignore it
						continue;
					}

					// Every vertex of every part is projected and transformed, then added to the
					// rectangle.
					IGeoObject obj = layer.GetGeoObject_Unsorted_Impl(i);
					Point[][] coords = obj.GetCoords();
					foreach (Point[] cc in coords)
					{
						foreach (Point p in cc)
						{
							rect = rect.AddL(trans1.ApplyForward(proj1.Project(p)));
						}
					}
				}
			
				// The draw offset is added once to the final union, not per object.
				rect.Left += maxDrawOffset.Left;
				rect.Right += maxDrawOffset.Right;
				rect.Top += maxDrawOffset.Top;
				rect.Bottom += maxDrawOffset.Bottom;

				return rect;
			}

		}

		#region Properties (interface IMapLayer)
		/// <summary>
		/// The getter returns the flag under a read lock; the setter changes it inside a named,
		/// undoable transaction.
		/// </summary>
		public override bool Visible
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// The finally block commits the transaction on every path, including the return
				// inside try.
				Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction(null);
				try
				{
					_map.ManagedPage.Layout.ReadLock(ta);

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
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta;
				// The transaction name depends on whether the layer is being shown or hidden.
				if (value) 
				{
					ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_ShowMapLayer");
				}
				else
				{
					ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_HideMapLayer");
				}
				
				try
				{
					((Layout)_map.Layout).WriteLock(ta);

					// Setting the current value does nothing; the transaction is still committed
					// by finally.
					if (value == _visible)
						return;

					// The pre-event fires before the memento is saved, and the memento is saved
					// before the field changes, so the stored state holds the old value.
					EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityChanged, false);

					ta.SaveObjectMemento(this);
					this._visible = value;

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

		/// <summary>
		/// Checks the visible flag and the object scale bounds; a zero bound is ignored, the
		/// minimum is inclusive and the maximum exclusive. With bounds 1000 and 50000, scale 999
		/// gives false, 1000 true and 50000 false.
		/// </summary>
		public bool CurrentlyVisible(float scale)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = ((Layout)_map.Layout).StartAndGetTransaction(null);
			try
			{
				((Layout)_map.Layout).ReadLock(ta);

				if (!_visible)
				{
					return false;
				}

                if (_scaleBounds.MinimumObjectScale != 0.0f && scale < _scaleBounds.MinimumObjectScale)
				{
					return false;
				}


                if (_scaleBounds.MaximumObjectScale != 0.0f && scale >= _scaleBounds.MaximumObjectScale)
				{
					return false;
				}

				return true;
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

		public bool Disposed
		{
			get
			{
				return _disposed;
			}
		}


		#endregion

		#region ILayerRenderer stuff

		/// <summary>
		/// Gets the number of renderer instances in this map layer item
		/// </summary>
		public int RendererCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction(null);
				try
				{
					_map.ManagedPage.Layout.ReadLock(ta);

					return _renderers.Count;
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


		/// <summary>
		/// Gets the array of renderer instances in this map layer item
		/// </summary>
		public SymeLor.GeoMarketing.Interfaces.ILayerRenderer[] Renderers
		{
			// Builds a new array on each call, so changing the result does not change the renderer
			// list.
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction(null);
				try
				{
					_map.ManagedPage.Layout.ReadLock(ta);

					if (_renderers == null)
					{
						return new SymeLor.GeoMarketing.Interfaces.ILayerRenderer[0];
					}

					SymeLor.GeoMarketing.Interfaces.ILayerRenderer[] res = new SymeLor.GeoMarketing.Interfaces.ILayerRenderer[_renderers.Count];

					for(int i=0; i<res.Length; ++i)
					{
						res[i] = _renderers[i];
					}

					return res;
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

		/// <summary>
		/// Adds a renderer and returns its index. A renderer bound to another map layer is copied
		/// first, so the stored object may differ from the argument.
		/// </summary>
		public int AddRenderer(SymeLor.GeoMarketing.Interfaces.ILayerRenderer renderer)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // The renderer type is checked by the name of its built-in type, before any
            // transaction starts.
            if (!FeatureManager.SupportsFeature(((BuiltinLayerRendererType)renderer.Type).ToString()))
                throw new NotSupportedException();

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_AddLayerRenderer");
			try
			{
				_map.ManagedPage.Layout.WriteLock(ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, false);

				ta.SaveObjectMemento(this);

                if (renderer.MapLayer != this)
                {
                    renderer = ((IBackendRenderer)renderer).CreateCopy(this);
                }

                _renderers.Add((IBackendRenderer)renderer);
                ((IBackendRenderer)renderer).InitDependencies();

				// When the list was empty, the new renderer is the first and only one, so
				// ActiveRendererChanged is also fired.
				if (_renderers.Count == 1)
				{
					EventHub.FireEvent(ta, this, EventHub.EventType.ActiveRendererChanged, true);
				}

				EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, true);
				
				return (_renderers.Count-1);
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
		/// Returns the index of an existing renderer of this type if there is one, so no type is
		/// added twice; otherwise it creates one and adds it through the overload above, whose
		/// transaction runs inside this one.
		/// </summary>
		public int AddRenderer(ushort type)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (!FeatureManager.SupportsFeature(((BuiltinLayerRendererType)type).ToString()))
                throw new NotSupportedException();

			Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction("TA_AddLayerRenderer");
			try
			{
				_map.ManagedPage.Layout.WriteLock(ta);
				
				for(int i = 0; i<_renderers.Count; ++i)
				{
					if(_renderers[i].Type == type)
						return i;
				}

                SymeLor.GeoMarketing.Interfaces.ILayerRenderer rendererInstance = ((Project)_map.Owner.Project).CreateLayerRenderer(type, this);

				return AddRenderer(rendererInstance);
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
	}
}
