using System;
using System.Security;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Reflection;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using RECTANGLE = SymeLor.GeoMarketing.Shared.RECTANGLE;
using SymeLor.GeoMarketing.Compatibility;
using System.Xml.XPath;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public class PictogramRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		/// <summary>
		/// Undo snapshot holding a deep copy of the renderer data.
		/// </summary>
		private class Memento : IMemento
		{
			public PictogramRendererData Data;


			/// <summary>
			/// Estimated memory use of the snapshot for undo bookkeeping. Example: 3 columns,
			/// pictograms and captions give 516 + 12 + 528 + 192 = 1248.
			/// </summary>
			public int MemorySize
			{
				get
				{
					int modifiedSize = 516;	// fixed part

					// now add variable length data
					if (Data.ColumnIDs != null)
						modifiedSize += Data.ColumnIDs.Length * 4;
					if (Data.Pictograms != null)
						modifiedSize += Data.Pictograms.Length * 2 * 88; 
					if (Data.PictogramCaptions != null)
						modifiedSize += Data.PictogramCaptions.Length * 2 * 32;

					return modifiedSize;
				}
			}
		}

		private ProjectMember		_owner;
		private MapLayer			_mapLayer;
		private Layer				_layer;
		private bool				_disposed;
		private PictogramRendererData	_data;
		private long				_writeBackInternalOffset;
		
		
		/// <summary>
		/// The owner is the project member behind the map's layout element. Binary offsets are kept
		/// for writing back later.
		/// </summary>
		public PictogramRenderer(MapLayer owner, BinaryReader br, long writeBackOffset, LegendSettings legendSettings)
		{
			_owner			= (ProjectMember)((ILayoutElement)owner.Map).Owner;
			_mapLayer		= owner;
			_layer			= (Layer)owner.Layer;
			_writeBackInternalOffset = writeBackOffset;
			_disposed = false;

			LoadData(br, legendSettings);
		}

		public PictogramRenderer(Layer owner, BinaryReader br, long writeBackOffset)
		{
			_owner			= owner;
			_mapLayer		= null;
			_layer			= owner;
			_writeBackInternalOffset = writeBackOffset;
			_disposed = false;

			LoadData(br, null);
		}

		public PictogramRenderer(Layer owner, XmlElement element)
		{
			_owner			= owner;
			_mapLayer		= null;
			_layer			= owner;
			_writeBackInternalOffset = 1;
			_disposed		= false;

			LoadData(element);
		}

		public PictogramRenderer(MapLayer owner, XmlElement element)
		{
			_owner			= (Layout)((ILayoutElement)owner.Map).Layout;
			_mapLayer		= owner;
			_layer			= (Layer)owner.Layer;
			_writeBackInternalOffset = 1;
			_disposed		= false;

			LoadData(element);
		}

		public object[] ChangePath
		{
			get 
			{	
				if (_mapLayer != null)
					return _mapLayer.ChangePath;
				return _layer.ChangePath;
			}
		}

		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}

		/// <summary>
		/// XML counterpart of CreateXml. Missing attributes take the defaults given here, and a
		/// pictogram without a symbol element gets the default symbol so the arrays stay parallel.
		/// </summary>
		private void LoadData(XmlElement element)
		{
			// Initialization of the data
			_data = new PictogramRendererData();
			_data.DrawObjects				= XmlTools.ParseBooleanAttribute(element, "drawObjects", false);
			_data.DrawTransparent			= XmlTools.ParseBooleanAttribute(element, "drawTransparent", true);
			_data.SizeStagger.Type			= XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			_data.SizeStagger.FirstSize		= XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			_data.SizeStagger.LastSize		= XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);
			_data.AlignPictograms			= XmlTools.ParseBooleanAttribute(element, "alignPictograms", false);
			_data.PictogramAlignment		= XmlTools.ParseEnumAttribute<ContentAlignment>(element, "alignment", ContentAlignment.MiddleCenter);
			
			// Get the symbols from the XML block and add it to the data
			List<SymbolDescription> symbols	= new List<SymbolDescription>();
			List<int>				colIds	= new List<int>();
			List<string>            captions = new List<string>();
			XmlElement           symbElem;
			foreach (XmlElement pict in element.SelectNodes("pictogram"))
			{
				// Parse the column id
				colIds.Add(XmlTools.ParseIntAttribute(pict, "columnId", -1));

				// Parse the caption
				captions.Add(XmlTools.GetStringAttribute(pict, "description", ""));

				// Parse the symbol
				symbElem = (XmlElement)pict.SelectSingleNode("symbol");
				if (symbElem != null)
					symbols.Add(XmlTools.ParseSymbolElement(symbElem));
				else
					symbols.Add(SymbolDescription.CreateDefault());
			}	
			// Now store the lists in the data
			_data.Pictograms = symbols.ToArray();
			_data.PictogramCaptions = captions.ToArray();
			_data.ColumnIDs = colIds.ToArray();

			// Get the legend data from the XML block
			XmlElement	legend = (XmlElement)element.SelectSingleNode("legend");
			// Without a legend element the values set by the data constructor stay in place.
			if (legend != null)
			{
				_data.AdjustLegendAutomatically			= XmlTools.ParseBooleanAttribute(legend, "autoText", true);
				_data.ShowLegendObjectCounts			= XmlTools.ParseBooleanAttribute(legend, "objectCount", false);
				_data.LegendColumns						= XmlTools.ParseIntAttribute(legend, "columns", 1);
				_data.LegendTitle						= XmlTools.GetStringAttribute(legend, "title", "");
				_data.LegendSubtitle					= XmlTools.GetStringAttribute(legend, "subtitle", "");
			}
		}

		/// <summary>
		/// Reads the binary format written by SaveTo. A null reader leaves empty data, which
		/// CreateCopy uses before it sets the real data.
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			// Initialization of the data
			_data = new PictogramRendererData();
			if (br != null)
			{
				RGX_PictogramRenderer	rgx = RGX_PictogramRenderer.ReadFrom(br);
				_data.AdjustLegendAutomatically	= rgx.AdjustLegendAutomatically != 0;
				_data.AlignPictograms			= rgx.AlignPictograms != 0;
				_data.ColumnIDs					= new int[rgx.PictogramCount];
				_data.Pictograms				= new SymbolDescription[rgx.PictogramCount];
				_data.PictogramCaptions			= new string[rgx.PictogramCount];
				_data.DrawObjects				= rgx.DrawObjects != 0;
				// The binary format has no transparency flag, so the default is used.
				_data.DrawTransparent			= true;
				_data.LegendColumns				= rgx.LegendColumns;
				if (legendSettings != null)
				{
					// Fonts in the file go into the shared legend settings, not into the renderer
					// data.
					legendSettings.NormalFont		= legendSettings.Heading3Font	= rgx.LegendItemFont.ToFontDescription();
					legendSettings.Heading2Font		= rgx.LegendSubtitleFont.ToFontDescription();
					legendSettings.Heading1Font		= rgx.LegendTitleFont.ToFontDescription();
				}
				_data.PictogramAlignment		= Tools.FromByteCode(rgx.PictogramAlignment);
				_data.ShowLegendObjectCounts	= rgx.ShowLegendObjectCounts != 0;
				
				// The title and subtitle follow the header directly, with lengths from the header.
				_data.LegendTitle				= Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
				_data.LegendSubtitle			= Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));

				int						start, length;
				for (start = 0; start < rgx.PictogramCount; start++)
				{
					_data.ColumnIDs[start]			= br.ReadInt32();
					length							= br.ReadInt32();
					_data.PictogramCaptions[start]	= Encoding.UTF8.GetString(br.ReadBytes(length));
					_data.Pictograms[start]			= RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
				}
			}
		}

		#region IBackendRenderer methods

		/// <summary>
		/// Dependencies are registered only after construction, once the layer and its columns can
		/// be resolved.
		/// </summary>
		public void InitDependencies()
		{
			if ((_layer != null) && (_mapLayer != null))
				RegisterEvents();
		}

		/// <summary>
		/// The copy starts empty and receives the data through SetParameter, which deep-copies it
		/// and normalises the arrays.
		/// </summary>
		public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			PictogramRenderer renderer = new PictogramRenderer((MapLayer)forMapLayer, null, -1, null);	//just to create the renderer
			renderer.SetParameter("DATA", _data);

			return renderer;
		}

		/// <summary>
		/// Listens to layer geometry and object changes, visibility, anchors, each referenced
		/// column's data and name, its own data changes, and the individual renderer's style.
		/// Column listeners depend on the current ColumnIDs and are renewed by HandleDataChanged.
		/// </summary>
		private void RegisterEvents()
		{
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.AnchorsChanged);
			// Register as well to changes of the column
			foreach (int colID in _data.ColumnIDs)
			{
				// GetColumnByID may return no column for a stale ID; the listener is registered
				// with whatever it returns.
				EventHub.Register(HandleEvents, _layer.GetColumnByID(colID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(colID) as Column, EventHub.EventType.NameChanged);
			}
			EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);

			EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
			EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);

			EventHub.Register(HandleRenderersChanged, _mapLayer, EventHub.EventType.RenderersChanged);

		    EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
		}

		private void DeregisterEvents()
		{
			// Removes every listener this renderer registered, including the ones renewed later by
			// the handlers.
			EventHub.DeregisterAllForListener(this);
		}

		// Rebuild event listeners of individual renderer of our maplayer (this is a always a i-r).
		private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
		{
// The following conditional is needed since the dtor might be processed after another i-r is added.
// This is because in the dtor of a maplayer the object which is about to destruct gets a call
// to Destroy(). So if RenderersChanged events are still pending at that time, then uninteded calls
// to this method might occur.
			if(!postEvent)
			{
				EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
				EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
			}
			else
			{
				EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
				EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
			}
		}

		/// <summary>
		/// Keeps the column listeners in step with ColumnIDs: the pre-event drops them for the old
		/// IDs and the post-event adds them for the new IDs. Afterwards it continues into the
		/// normal redraw handling.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
		{
			if (!postEvent)
			{
				foreach (int colID in _data.ColumnIDs)
				{
					EventHub.Deregister(HandleEvents, _layer.GetColumnByID(colID) as Column, EventHub.EventType.DataChanged);
					EventHub.Deregister(HandlePotentialLegendUpdate, _layer.GetColumnByID(colID) as Column, EventHub.EventType.NameChanged);
				}
			}
			else
			{
				foreach (int colID in _data.ColumnIDs)
				{
					EventHub.Register(HandleEvents, _layer.GetColumnByID(colID) as Column, EventHub.EventType.DataChanged);
					EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(colID) as Column, EventHub.EventType.NameChanged);
				}
			}

			HandleEvents(ta, sender, type, postEvent, args);
		}

        /// <summary>
        /// Central redraw handler. It only acts while this renderer is the active one of a live,
        /// visible map layer.
        /// </summary>
        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
		{
			if (_mapLayer == null || _mapLayer.Deleted)
				return;
			if(!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale))
				return;
			if(_mapLayer.ActiveRenderer != this)
				return;

			if (type == EventHub.EventType.SymbolRedrawn)
				// This is the symbol redrawn event coming from the Individual Renderer after it finished in drawing the symbols
				// Ignore it in this renderer
				return;

			// Events from the individual renderer matter only if its objects are drawn here or if
			// its symbols size the pictograms.
			if (sender is IndividualRenderer)
			{
				// In this case it is important whether our object renderer draws or not
				if (!_data.DrawObjects && _data.SizeStagger.Type != SizeStaggerType.UseIndividual)
				{
					return;
				}
				// The i r draws and we should react to its events => redraw parameters:
				// Draw info as in the dot renderer
				if (_data.DrawObjects)
					((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
				// Draw the pictograms as in the PictogramRenderer
				if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual)
					RedrawOnEvent(args);
				return;
			}

			// Redraw the pictogram regions as in the PictogramRenderer
			RedrawOnEvent(args);

			// Notify the i r to redraw its symbol regions (but only if the iR exists, i.e. it is not the only renderer)
			EventHub.FireEvent(ta, this, EventHub.EventType.SymbolRedrawn, postEvent, args);
		}

		/// <summary>
		/// Queues redraw rectangles for the changed objects, each widened by the largest possible
		/// pictogram grid.
		/// </summary>
		public void RedrawOnEvent(params object[] args)
		{
			// We got a general drawing event, react by adding the three parameters necessary for the computation of redrawing
			IProjection		proj	= _mapLayer.Map.Projection;
			Transformation	tf		= _mapLayer.Map.Transformation;
			Point			refPt	= _mapLayer.Map.CentralPoint;
			RectF			symRect	= new RectF(GetMaxDrawOffset(_mapLayer, tf, proj, refPt));

			// Do we have a partial redraw or a full redraw
			if (args != null && args.Length >= 1 && args[0] is EventHub.ObjectRange)
			{
				EventHub.ObjectRange	range	= (EventHub.ObjectRange)args[0];
				// Up to 25 objects are redrawn one by one; larger changes fall back to a single
				// catch-all rectangle.
				if (range.MaxSpan <= 25)
				{
					// Get the coordinates for the pictograms that have actually changed and compute redraw rectangle
					foreach (int unsortedObjIx in range.UnsortedIndices(_layer))
					{
						Point	geoPt			= _mapLayer.GetGeoAnchorPoint_Impl(unsortedObjIx);
						PointF	p				= tf.ApplyForward(proj.Project(geoPt));		
						RectF	redrawRect		= new RectF(p.X, p.Y, p.X, p.Y);
						redrawRect				= redrawRect.Extend(symRect);
						_mapLayer.AddRedrawRectangle(redrawRect, false);
					}
				}
				else
				{
					// The more points have changed the more we enlargen the redraw rectangle until in the extreme case
					// we redraw the full layout (attribute data changes, spatial operations such as cutting, merging etc.)
					_mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
				}
			} 
			else
			{
				// Some large scale operations may cause tons of changes, we simply draw the full layout!
				RectF		lr			= tf.ApplyForward(_layer.ProjectedBoundingBox, true);
				lr = lr.Extend(symRect);
				_mapLayer.AddRedrawRectangle(lr, false);
			}
		}

		public void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// Read access by key. Each call runs in its own transaction with a read lock, which is
		/// committed in finally even when a value is returned from inside the try.
		/// </summary>
		public object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
                _owner.ReadLock(ta);

				switch(paramKey)
				{
					case "DATA":
						// A copy is returned so callers cannot change the renderer's data without
						// SetParameter.
						return _data.DeepClone();



					// used to determine what object is under a particular layout point
					//	keys[0] : System.Drawing.Point
					//	keys[1] : IMapItem - optional, if not specified Map in which layer is located is used
					// return  : int		
					case "KEYAT":
						_layer.ReadLock(ta);
	
						IMapMixin	mixin;
						// keys must hold two entries; a null second entry falls back to the own
						// map layer.
						if ((mixin = (IMapMixin)keys[1]) != null)
							return GetKeyAt((Point)keys[0], mixin);
						else
							return GetKeyAt((Point)keys[0], _mapLayer);

					// Get returns the rectangle covering the whole pictograms 
					//	keys[0] : int
					//	keys[1] : IMapItem - optional, if not specified Map in which layer is located is used
					// rerurn  : RectF		
					case "RECTANGLE":
					{
						_layer.ReadLock(ta);

						int				key			= (int)keys[0];
						IMapItem		skinItem	= (IMapItem)keys[1];

						if (skinItem == null)
							skinItem				= _mapLayer;

						// The key is mapped to the unsorted index that GetLayoutRectangle expects.
						return GetLayoutRectangle(_layer.GetUnsortedObjectIndex(key), skinItem);
					}

					// used to get the initial text on legend new objects
					// keys[0] : PictogramRendererData
					// returns the color renderer data with the default values in the captions
					case "LEGEND_DEFAULT_TEXTS":
					{
						_layer.ReadLock(ta);

						// Set the default values
						PictogramRendererData data		= (PictogramRendererData)keys[0];
						data.LegendTitle				= _layer.Name;
						data.LegendSubtitle				= "";
						// Without column IDs there are no captions.
						if (data.ColumnIDs == null)
						{
							data.PictogramCaptions		= new string[0];
						}
						else
						{
							// The caption array is resized to the column count.
							if (data.PictogramCaptions == null || data.PictogramCaptions.Length != data.ColumnIDs.Length)
								data.PictogramCaptions	= new string[data.ColumnIDs.Length];
							
							for (int i = 0; i < data.ColumnIDs.Length; i++)
							{
								IColumn		col			= _layer.GetColumnByID(data.ColumnIDs[i]);
								if (col == null)
									data.PictogramCaptions[i] = "";				// somebody deleted the column
								else
									data.PictogramCaptions[i] = col.Name;
							}
						}
						return data;					
					}

					// used to count the number of objects represented by each pictogram
					// keys[0] : int[] - contains column ids
					// returns an array containing the counts for each column
					case "COUNT":
					{
						// Counts only visible, not deleted, not grouped objects with a non-empty
						// or non-zero value; columns that no longer exist keep a count of 0.
						int[]	colIds		= (int[])keys[0];
						int[]	objCounts	= new int[colIds.Length];

						for (int i = 0; i < colIds.Length; i++)
						{
							Column	col		= (Column)_layer.GetColumnByID(colIds[i]);
							if (col == null)
								continue;

							for (int j = 0; j < _layer.PhysicalObjectCount_Impl; j++)
							{
								// Same visibility rule as in drawing, so the counts match the
								// pictograms shown.
								if (_layer.IsDeletedOrGrouped_Impl(j) || (col.IsNullable_Impl && col.IsNull_Impl(j)) || !_mapLayer.IsObjectVisible_Impl(j))
									continue;

								if (col.Type == ColumnType.Text && !col[j].Equals(""))
									objCounts[i]++;
								else if (col.GetValueAsDecimal(j) != 0)
									objCounts[i]++;
							}
						}
						return objCounts;
					}
					default:
						return null;
				}
			} 
			catch
			{
				_owner.RollbackTransaction();
				throw;
			} 
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Hit test: returns the key of the first visible object whose grid rectangle contains the
		/// point, or -1. The scan runs in physical order, so overlapping grids resolve to the
		/// lowest physical index.
		/// </summary>
		private int GetKeyAt(Point p, IMapItem skinItem)
		{
			for (int j = 0; j < _layer.PhysicalObjectCount_Impl; j++)
			{
				if(_layer.IsDeletedOrGrouped_Impl(j))				
					continue;
				if(!_mapLayer.IsObjectVisible_Impl(j))
					continue;

				// Get the rectangle covered by this symbols and check whether this symbol is in the "hit zone"
				RectF	r		= GetLayoutRectangle(j, skinItem);
				if (r.IsPointInsideL(p))
				{
					return _layer.UnsortedIndexToKey_Impl(j);
				}						
			}

			return -1;
		}

		/// <summary>
		/// Type code written first by SaveTo.
		/// </summary>
		public UInt16 Type { get { return 0x11;} }

		public void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			
			try
			{
				_owner.WriteLock(ta);
				// The pre-event lets HandleDataChanged deregister the column listeners for the old
				// ColumnIDs; the post-event at the end re-registers them for the new ones. Both
				// have to bracket the change to _data.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch(paramKey)
				{
					case "DATA":
						// The memento has to be taken before _data is replaced so that undo
						// restores the previous data.
						ta.SaveObjectMemento(this);

						// Stored as a deep copy so that later changes by the caller do not affect
						// the renderer.
						_data						= ((PictogramRendererData)parameters[0]).DeepClone();
						
						// Set the remaining values to appropriate defaults - since this is used by special instances this should
						// be handled here and not by the server
						if (_data.ColumnIDs.Length != _data.Pictograms.Length)
						{
							int[]	oldData			= _data.ColumnIDs;
							_data.ColumnIDs			= new int[_data.Pictograms.Length];
							Array.Copy(oldData, 0, _data.ColumnIDs, 0, Math.Min(oldData.Length, _data.ColumnIDs.Length));
							// New column slots get -1, which is meant to resolve to no column, so
							// these pictograms are never shown until a column is chosen.
							for (int i = oldData.Length; i < _data.ColumnIDs.Length; i++)
								_data.ColumnIDs[i]	= -1;
						}
						if (_data.ColumnIDs.Length != _data.PictogramCaptions.Length)
						{
							string[]	oldData		= _data.PictogramCaptions;
							_data.PictogramCaptions	= new string[_data.ColumnIDs.Length];
							Array.Copy(oldData, 0, _data.PictogramCaptions, 0, Math.Min(oldData.Length, _data.PictogramCaptions.Length));
							// New captions start empty so that saving and legend building never
							// meet a missing entry.
							for (int i = oldData.Length; i < _data.PictogramCaptions.Length; i++)
								_data.PictogramCaptions[i]	= "";
						}
							
						// Automatic mode overwrites all captions and the title from the layer and
						// column names.
						if (_data.AdjustLegendAutomatically == true)
							UpdateLegendAutoText();
						else
						{
							// let us ensure that there are no null strings in them...
							for (int i = 0; i < _data.PictogramCaptions.Length; i++)
								if (_data.PictogramCaptions[i] == null)
									_data.PictogramCaptions[i]	= "";
						}										
						break;
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			} 
			catch
			{
				_owner.RollbackTransaction();
				throw;
			} 
			finally
			{
				_owner.CommitTransaction();
			}
		}

		private void UpdateLegendAutoText()
		{
			// Set the default values
			_data.LegendTitle				= _layer.Name;
			_data.LegendSubtitle			= "";
			for (int i = 0; i < _data.ColumnIDs.Length; i++)
			{
				IColumn		col				= _layer.GetColumnByID(_data.ColumnIDs[i]);
				if (col == null)
					_data.PictogramCaptions[i] = "";				// somebody deleted the column
				else
					_data.PictogramCaptions[i] = col.Name;
			}
		}

		/// <summary>
		/// The first renderer with type code 0x01 is taken as the individual renderer, or null if
		/// there is none.
		/// </summary>
		private IndividualRenderer GetObjectRenderer()
		{
			foreach (var renderer in _mapLayer.Renderers)
			{
				IBackendRenderer r = (IBackendRenderer)renderer;
				if (r.Type == 0x01)
				{
					return (IndividualRenderer)r;
				}
			}
			return null;
		}

		/// <summary>
		/// Draws each visible object's pictogram grid at pixel level. The code below assumes
		/// ColumnIDs and Pictograms have the same length, which SetParameter enforces.
		/// </summary>
		public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			// Draw the symbols for the individual Renderer
			IndividualRenderer	iRenderer	= GetObjectRenderer();
			// Object geometry is drawn first so that the pictograms appear on top of it.
			if (_data.DrawObjects && iRenderer != null)
			{
				// Check transparency
				if (_layer.Type == LayerType.Polygon && _data.DrawTransparent == false)
					// Treat transparency as an attribute of the color renderer
					iRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
				else
					// Use default, i.e. transparency as a part of the color selection (lines draw them transparent, areas use default behaviour)
					iRenderer.DrawTransparent(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
			}

			// Use as well as marker whether the symbols are already initialized since this depends on whether the columns exist
			bool			symbolsInited			= false;

			// Get the correct projection and transformatioF
			IProjection		proj	= drawManager.Projection;
			Transformation	tf		= drawManager.Transformation;

			// Arrays of the pictogram visibility and the columns referenced
			bool[]			visState	= new bool[_data.ColumnIDs.Length];
			Column[]		columns		= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);

			// Get the area clipping of the drawing manager
			RectF			rect		= tf.ApplyForward(proj.Project(geoBox), true);

			IList<SymbolDescription> irSymbols = null;
			IndividualRenderer	irRenderer	= null;
			SizeF[]				pictogramSizes = new SizeF[_data.Pictograms.Length];
			// Only point layers can take the individual renderer's symbol sizes; for other layers
			// pictogramSizes keeps one entry per pictogram.
			if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual))
			{
				foreach (ILayerRenderer l in _mapLayer.Renderers)
				{
					IBackendRenderer r = (IBackendRenderer)l;
					if (r is IndividualRenderer)
					{
						irRenderer = (IndividualRenderer)r;
						// Retrieve the symbols used by the i r and initialize the grid for it
						float	effectiveScale		= Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, drawManager.SkinItem, _mapLayer);
						irSymbols					= irRenderer.GetSymbols(drawManager.SkinItem as MapItem, effectiveScale);
						// Resized so the size table matches the slot layout that InitSymbols uses
						// in IR symbol mode.
						pictogramSizes				= new SizeF[_data.Pictograms.Length * irRenderer.SymbolCount];
						break;
					}
				}
			}
			// Now process the symbols as in the color renderer
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Check whether the object is visible - Columns may be inactive
				if (_layer.IsDeletedOrGrouped_Impl(i) || !_mapLayer.IsObjectVisible_Impl(i))
					continue;

				// Check whether the pictogram is visible - in this case adjust the alignment
				ContentAlignment	alignment	= _data.PictogramAlignment;
				
				// Convert the point of a point layer into layout coordinates - in case of area and line layer draw symbols at the centroid
				Point	pos;
				// Aligned pictograms on point layers are placed next to the object's symbol using
				// the individual renderer's anchor, which may also change the alignment. Every
				// other case uses the plain anchor point and a centred grid.
				if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
					pos					= iRenderer.GetAnchorPoint(i, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(i), ref alignment, drawManager.SkinItem, drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint);
				else
				{
					PointF	orgPos		= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
					pos					= new Point((int)orgPos.X, (int)orgPos.Y);
					alignment			= ContentAlignment.MiddleCenter;
				}

				// Draw only the pictograms in the visible part
				if (!rect.IsPointInsideL(pos))
					continue;

				// Get the real visibilities of the pictograms
				int			pictCount		= 0;
				SizeF		maxPictSize		= new SizeF(0, 0);
				for (int j = 0; j < columns.Length; j++)
				{
					if (columns[j] == null)			
						continue;
					// A pictogram is shown only when the column value is non-null and, for text,
					// non-empty or, for other types, non-zero. Deleted columns leave visState
					// untouched for that slot, and the draw loop relies on that entry still being
					// false.
					if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(i))
						visState[j]	= false;
					else
					{
						visState[j]	= false;
						// Text columns that are empty fall through to GetValueAsDecimal, so the
						// decimal test decides for them as well.
						if (columns[j].Type == ColumnType.Text && !columns[j][i].Equals(""))
							visState[j]	= true;
						else if (columns[j].GetValueAsDecimal(i) != 0)
							visState[j]	= true;
					}
					if (visState[j])
					{
						pictCount++;
						// Symbols are set up lazily on the first visible pictogram, so objects
						// with no values at all never cause symbol initialisation in the draw
						// manager.
						if (!symbolsInited)
						{
							InitSymbols(drawManager, irSymbols, pictogramSizes);
							symbolsInited = true;
						}
						// since the pictograms may have different sizes we have to determine the maximal size of the visible pictograms
						// also this has to be done on the pixel level since this is the initial stage
						if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
						{
							int symbolIndex = irRenderer.GetSymbolIndex(i);
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height);
						} 
						else
						{
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
						}
					}
				}
				// If there are no visible pictograms here we can exit this step
				if (pictCount == 0)
					continue;

				// Get the size of a pictogram in layout - add a 10% surrounding space
				maxPictSize.Width *= 1.1f; maxPictSize.Height *= 1.1f;
				// Compute the size footprint of the column and setup the positions
				int		     nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
				int		     nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
				int		     curCol		    = 0;
				int		     curRow		    = 0;
				PointF	     layP			= drawManager.LDC.FromLayoutToClipBoxPixel_Float(new PointF(pos.X, pos.Y));

				// Horizontal shift of the first cell centre relative to the anchor. Example with 3
				// columns of width w: Center moves by -w so the centres sit at -w, 0, +w; Right
				// starts at +0.5w so the grid lies right of the anchor; Left starts at -2.5w so
				// the last centre is at -0.5w.
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.TopCenter:
						layP.X				-= 0.5f * (nCols - 1) * maxPictSize.Width;
						break;
					case ContentAlignment.BottomRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.TopRight:
						layP.X				+= 0.5f * maxPictSize.Width;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.TopLeft:
						layP.X				-= (nCols - 0.5f) * maxPictSize.Width;
						break;
				}
				// Vertical placement in pixel space, where Y grows downward. Bottom puts the first
				// row half a cell below the anchor, Middle centres the rows, and Top moves the
				// grid up so the last row ends half a cell above the anchor.
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
					case ContentAlignment.BottomLeft:
						layP.Y				+= 0.5f * maxPictSize.Height;
						break;
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.MiddleLeft:
						layP.Y				-= 0.5f * (nRows - 1) * maxPictSize.Height;
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
					case ContentAlignment.TopLeft:
						layP.Y				-= (nRows - 0.5f) * maxPictSize.Height;
						break;
				}
				// Now everything is initialized - draw the visible pictograms
				for (int j = 0; j < _data.Pictograms.Length; j++)
				{
					// check whether the pictogram is visible
					if (!visState[j])
						continue;

					// determine the graphical coordinates
					PointF graphP		= new PointF(layP.X + curCol * maxPictSize.Width,
													 layP.Y + curRow  * maxPictSize.Height);

					// increment the grid coordinates
					curCol++;
					if (curCol >= nCols)
					{
						curCol = 0;
						curRow++;
					}
					// Finally draw the symbol
					if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irRenderer != null))
					{
						int symbolIndex = irRenderer.GetSymbolIndex(i);
						drawManager.DrawPixelSymbol(graphP, j * irSymbols.Count + symbolIndex);
					} 
					else
					{
						drawManager.DrawPixelSymbol(graphP, j);
					}
				}
			}
		}

		/// <summary>
		/// Applies the size stagger to a copy of the pictogram symbol. None and IRSymbol leave the
		/// size alone here; IRSymbol sizes are applied in InitSymbols.
		/// </summary>
		private SymbolDescription AdaptSize(int pict, SymbolDescription sd)
		{
			switch (_data.SizeStagger.Type)
			{
				// Now apply the size stagger to the pictograms
				case SizeStaggerType.Constant:
					sd.Size		= _data.SizeStagger.FirstSize;
					break;
				case SizeStaggerType.Staggered:
					// The single-pictogram check also prevents a division by zero in the formula
					// below.
					if (_data.SizeStagger.FirstSize == _data.SizeStagger.LastSize || _data.Pictograms.Length == 1)
					{
						sd.Size	= _data.SizeStagger.FirstSize;
					}
					else
					{
						// Sizes are spread linearly over the pictogram index. Example: FirstSize
						// 10, LastSize 20 and 3 pictograms give 10, 15 and 20.
						sd.Size	= _data.SizeStagger.FirstSize + pict / (float)(_data.Pictograms.Length - 1) * 
														 (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
					}
					break;
				case SizeStaggerType.None:
					break;
				case SizeStaggerType.UseIndividual:
					break;
			}
			return sd;
		}

		public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}

		/// <summary>
		/// Draws selection boxes around each pictogram of the selected objects. With toggle, only
		/// objects whose selection changed are drawn.
		/// </summary>
		public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				
			IndividualRenderer	iRenderer	= GetObjectRenderer();
			// When objects are drawn, the selection of the individual renderer stands in for the
			// pictograms.
			if (_data.DrawObjects && iRenderer != null)
			{
				iRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer,	safeGeoDistance, toggle);
				return;
			}

			// Use as well as marker whether the symbols are already initialized since this depends on whether the columns exist
			bool			symbolsInited			= false;

			// Get the correct projection and transformatioF
			IProjection		proj	= drawManager.Projection;
			Transformation	tf		= drawManager.Transformation;

			// Arrays of the pictogram visibility and the columns referenced
			bool[]			visState	= new bool[_data.ColumnIDs.Length];
			Column[]		columns		= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);

			IList<SymbolDescription> irSymbols = null;
			IndividualRenderer	irRenderer	= null;
			SizeF[]				pictogramSizes = new SizeF[_data.Pictograms.Length];
			if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual))
			{
				foreach (ILayerRenderer l in _mapLayer.Renderers)
				{
					IBackendRenderer r = (IBackendRenderer)l;
					if (r is IndividualRenderer)
					{
						irRenderer = (IndividualRenderer)r;
						// Retrieve the symbols used by the i r and initialize the grid for it
						float	effectiveScale		= Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, drawManager.SkinItem, _mapLayer);
						irSymbols					= irRenderer.GetSymbols(drawManager.SkinItem as MapItem, effectiveScale);
						pictogramSizes				= new SizeF[_data.Pictograms.Length * irRenderer.SymbolCount];
						break;
					}
				}
			}

			// Get the area clipping of the drawing manager
			RectF			rect		= tf.ApplyForward(proj.Project(geoBox), true);
			
			// Now process the symbols as in the color renderer
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Check whether the object is visible - Columns may be inactive
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				if (toggle && !ulv.SelectionChanged_Unsorted(i))
					continue;
				if (!toggle && !ulv.IsSelected_Unsorted(i))
					continue;

				// Get the alignment mode for the pictogram
				ContentAlignment	alignment	= _data.PictogramAlignment;
				// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
				Point	pos;
				if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
					pos					= iRenderer.GetAnchorPoint(i, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(i), ref alignment, drawManager.SkinItem, drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint);
				else
				{
					PointF	orgPos		= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
					pos					= new Point((int)orgPos.X, (int)orgPos.Y);
					alignment			= ContentAlignment.MiddleCenter;
				}

				// Draw only the pictograms in the visible part
				if (!rect.IsPointInsideL(pos))
					continue;

				// Get the real visibilities of the pictograms
				int			pictCount		= 0;
				SizeF		maxPictSize		= new SizeF(0, 0);
				for (int j = 0; j < columns.Length; j++)
				{
					if (columns[j] == null)			
						continue;
					if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(i))
						visState[j]	= false;
					else
					{
						visState[j]	= false;
						if (columns[j].Type == ColumnType.Text && !columns[j][i].Equals(""))
							visState[j]	= true;
						else if (columns[j].GetValueAsDecimal(i) != 0)
							visState[j]	= true;
					}
					if (visState[j])
					{
						pictCount++;
						if (!symbolsInited)
						{
							InitSymbols(drawManager, irSymbols, pictogramSizes);
							symbolsInited = true;
						}
						// since the pictograms may have different sizes we have to determine the maximal size of the visible pictograms
						// also this has to be done on the pixel level since this is the initial stage
						if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
						{
							int symbolIndex = irRenderer.GetSymbolIndex(i);
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height);
						} 
						else
						{
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
						}
					}
				}
				// If there are no visible pictograms here we can exit this step
				if (pictCount == 0)
					continue;

				// Get the size of a pictogram in layout - add a 10% surrounding space
				maxPictSize.Width *= 1.1f; maxPictSize.Height *= 1.1f;
				// Compute the size footprint of the column and setup the positions
				int		     nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
				int		     nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
				int		     curCol		    = 0;
				int		     curRow		    = 0;
				PointF	     layP			= drawManager.LDC.FromLayoutToClipBoxPixel_Float(new PointF(pos.X, pos.Y));

				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.TopCenter:
						layP.X				-= 0.5f * (nCols - 1) * maxPictSize.Width;
						break;
					case ContentAlignment.BottomRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.TopRight:
						layP.X				+= 0.5f * maxPictSize.Width;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.TopLeft:
						layP.X				-= (nCols - 0.5f) * maxPictSize.Width;
						break;
				}
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
					case ContentAlignment.BottomLeft:
						layP.Y				+= 0.5f * maxPictSize.Height;
						break;
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.MiddleLeft:
						layP.Y				-= 0.5f * (nRows - 1) * maxPictSize.Height;
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
					case ContentAlignment.TopLeft:
						layP.Y				-= (nRows - 0.5f) * maxPictSize.Height;
						break;
				}
				// Now everything is initialized - draw the visible pictograms
				drawManager.ClearObject(dmBuffer);
				for (int j = 0; j < _data.Pictograms.Length; j++)
				{
					// check whether the pictogram is visible
					if (!visState[j])
						continue;

					// determine the graphical coordinates
					PointF graphP	 = new PointF(layP.X + curCol * maxPictSize.Width,
												  layP.Y + curRow  * maxPictSize.Height);

					// increment the grid coordinates
					curCol++;
					if (curCol >= nCols)
					{
						curCol = 0;
						curRow++;
					}
					// Finally draw the symbol
					if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
					{
						int symbolIndex = irRenderer.GetSymbolIndex(i);
						// Box of the real symbol size centred on the cell, without the 10%
						// spacing.
						drawManager.AddPixelBox(new RectF(graphP.X - pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width / 2.0f,
							graphP.Y - pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height / 2.0f,
							graphP.X + pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width / 2.0f,
							graphP.Y + pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height / 2.0f), dmBuffer);
					} 
					else
					{
						drawManager.AddPixelBox(new RectF(graphP.X - pictogramSizes[j].Width / 2.0f,
							graphP.Y - pictogramSizes[j].Height / 2.0f,
							graphP.X + pictogramSizes[j].Width / 2.0f,
							graphP.Y + pictogramSizes[j].Height / 2.0f), dmBuffer);
					}
					drawManager.EndPart(dmBuffer);
					drawManager.EndPart(dmBuffer);
				}
				drawManager.MarkObject(-1, false, dmBuffer);
			}
		}

		/// <summary>
		/// Draws each object's pictogram boxes tagged with an ID for picking. drawVisible selects
		/// the visible objects when true and the invisible ones when false, because of the XOR.
		/// </summary>
		public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool drawVisible)
		{
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			IndividualRenderer	iRenderer	= GetObjectRenderer();
			if (_data.DrawObjects && iRenderer != null)
			{
				iRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, drawVisible);
				return;
			}

			// Use as well as marker whether the symbols are already initialized since this depends on whether the columns exist
			bool			symbolsInited			= false;

			// Get the correct projection and transformatioF
			IProjection		proj	= drawManager.Projection;
			Transformation	tf		= drawManager.Transformation;

			// Arrays of the pictogram visibility and the columns referenced
			bool[]			visState	= new bool[_data.ColumnIDs.Length];
			Column[]		columns		= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);

			IList<SymbolDescription> irSymbols = null;
			IndividualRenderer	irRenderer	= null;
			SizeF[]				pictogramSizes = new SizeF[_data.Pictograms.Length];
			if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual))
			{
				foreach (ILayerRenderer l in _mapLayer.Renderers)
				{
					IBackendRenderer r = (IBackendRenderer)l;
					if (r is IndividualRenderer)
					{
						irRenderer = (IndividualRenderer)r;
						// Retrieve the symbols used by the i r and initialize the grid for it
						float	effectiveScale		= Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, drawManager.SkinItem, _mapLayer);
						irSymbols					= irRenderer.GetSymbols(drawManager.SkinItem as MapItem, effectiveScale);
						pictogramSizes				= new SizeF[_data.Pictograms.Length * irRenderer.SymbolCount];
						break;
					}
				}
			}
			// Get the area clipping of the drawing manager
			RectF			rect		= tf.ApplyForward(proj.Project(geoBox), true);
			
			// Now process the symbols as in the color renderer
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Check whether the object is visible - Columns may be inactive
				if (_layer.IsDeletedOrGrouped_Impl(i) || drawVisible ^ _mapLayer.IsObjectVisible_Impl(i))
					continue;

				// Check whether the pictogram is visible - in this case adjust the alignment
				ContentAlignment	alignment	= _data.PictogramAlignment;

				// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
				Point	pos;
				if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
					pos					= iRenderer.GetAnchorPoint(i, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(i), ref alignment, drawManager.SkinItem, drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint);
				else
				{
					PointF	orgPos		= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
					pos					= new Point((int)orgPos.X, (int)orgPos.Y);
					alignment			= ContentAlignment.MiddleCenter;
				}
				// Draw only the pictograms in the visible part
				if (!rect.IsPointInsideL(pos))
					continue;

				// Get the real visibilities of the pictograms
				int			pictCount		= 0;
				SizeF		maxPictSize		= new SizeF(0, 0);
				for (int j = 0; j < columns.Length; j++)
				{
					if (columns[j] == null)			
						continue;
					if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(i))
						visState[j]	= false;
					else
					{
						visState[j]	= false;
						if (columns[j].Type == ColumnType.Text && !columns[j][i].Equals(""))
							visState[j]	= true;
						else if (columns[j].GetValueAsDecimal(i) != 0)
							visState[j]	= true;
					}
					if (visState[j])
					{
						pictCount++;
						if (!symbolsInited)
						{
							InitSymbols(drawManager, irSymbols, pictogramSizes);
							symbolsInited = true;
						}
						// since the pictograms may have different sizes we have to determine the maximal size of the visible pictograms
						// also this has to be done on the pixel level since this is the initial stage
						if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
						{
							int symbolIndex = irRenderer.GetSymbolIndex(i);
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height);
						} 
						else
						{
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
						}
					}
				}
				// If there are no visible pictograms here we can exit this step
				if (pictCount == 0)
					continue;

				// Get the size of a pictogram in layout - add a 10% surrounding space
				maxPictSize.Width *= 1.1f; maxPictSize.Height *= 1.1f;
				// Compute the size footprint of the column and setup the positions
				int		     nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
				int		     nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
				int		     curCol		    = 0;
				int		     curRow		    = 0;
				// Convert the point of a point layer into layout coordinates
				PointF	     layP			= drawManager.LDC.FromLayoutToClipBoxPixel_Float(new PointF(pos.X, pos.Y));

				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.TopCenter:
						layP.X				-= 0.5f * (nCols - 1) * maxPictSize.Width;
						break;
					case ContentAlignment.BottomRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.TopRight:
						layP.X				+= 0.5f * maxPictSize.Width;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.TopLeft:
						layP.X				-= (nCols - 0.5f) * maxPictSize.Width;
						break;
				}
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
					case ContentAlignment.BottomLeft:
						layP.Y				+= 0.5f * maxPictSize.Height;
						break;
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.MiddleLeft:
						layP.Y				-= 0.5f * (nRows - 1) * maxPictSize.Height;
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
					case ContentAlignment.TopLeft:
						layP.Y				-= (nRows - 0.5f) * maxPictSize.Height;
						break;
				}
				// Now everything is initialized - draw the visible pictograms
				drawManager.ClearObject(dmBuffer);
				for (int j = 0; j < _data.Pictograms.Length; j++)
				{
					// check whether the pictogram is visible
					if (!visState[j])
						continue;

					// determine the graphical coordinates
					PointF graphP	 = new PointF(layP.X + curCol * maxPictSize.Width,
												  layP.Y + curRow  * maxPictSize.Height);

					// increment the grid coordinates
					curCol++;
					if (curCol >= nCols)
					{
						curCol = 0;
						curRow++;
					}
					// Finally draw the symbol
					if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irRenderer != null))
					{
						int symbolIndex = irRenderer.GetSymbolIndex(i);
						drawManager.AddPixelBox(new RectF(graphP.X - pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width / 2.0f,
							graphP.Y - pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height / 2.0f,
							graphP.X + pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width / 2.0f, 
							graphP.Y + pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height / 2.0f), dmBuffer);
					} 
					else
					{
						drawManager.AddPixelBox(new RectF(graphP.X - pictogramSizes[j].Width / 2.0f,
							graphP.Y - pictogramSizes[j].Height / 2.0f,
							graphP.X + pictogramSizes[j].Width / 2.0f,
							graphP.Y + pictogramSizes[j].Height / 2.0f), dmBuffer);
					}
					drawManager.EndPart(dmBuffer);
					drawManager.EndPart(dmBuffer);
				}
				int	idx;
				// The mapping list may be filled from several threads, so the index has to be
				// taken and the entry added under one lock. The index then maps the drawn ID back
				// to the object.
				ThreadSync.Enter(mapping); try	{ idx = mapping.Count; mapping.Add(i); } finally { ThreadSync.Exit(mapping); }
				drawManager.DrawObjectID(-1, idx, dmBuffer);
			}
		}

		/// <summary>
		/// Prepares the draw manager's symbol slots and records each slot's pixel size in
		/// pictogramSizes. The slot layout has to match the indices that the draw loops compute.
		/// </summary>
		private void InitSymbols(DrawManager drawManager, IList<SymbolDescription> irSymbols, SizeF[] pictogramSizes)
		{
			// Based on the symbols available for the i renderer and 
			if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
			{
				// IR symbol mode creates one slot per combination: pictogram i with IR symbol j
				// goes to slot i * Count + j. Example: 3 pictograms and 4 IR symbols need 12
				// slots, and pictogram 2 with symbol 1 uses slot 9.
				drawManager.InitSymbols(_data.Pictograms.Length * irSymbols.Count);

				// Adapt the pictogram symbols to the size of the individual renderer - but include the individualized symbol size
				for (int i = 0; i < _data.Pictograms.Length; i++)
				{
					// SymbolDescription is a struct, so this is a copy; overwriting its size
					// fields leaves the stored pictogram unchanged.
					SymbolDescription pictogramSymb	= _data.Pictograms[i];
					// now combine it with all the IR's available symbols
					for (int j = 0; j < irSymbols.Count; j++)
					{
						SymbolDescription irSymb = irSymbols[j];
						pictogramSymb.Size		= irSymb.Size;
						pictogramSymb.MinSize	= irSymb.MinSize;
						pictogramSymb.MaxSize	= irSymb.MaxSize;
						pictogramSymb.Fixation	= irSymb.Fixation;					
						// HotSpot 50/50 centres the symbol on its grid cell position, which the
						// cell arithmetic in the draw loops assumes.
						pictogramSymb.HotSpot	= new PointF(50, 50); // centered pictogram
						drawManager.SetupSymbol(i * irSymbols.Count + j, pictogramSymb, _owner.Project);
						pictogramSizes[i * irSymbols.Count + j] = drawManager.GetSymbolPixelSize(i * irSymbols.Count + j);						
					}
				}
			} 
			else
			{
				drawManager.InitSymbols(_data.Pictograms.Length);
				for (int i = 0; i < _data.Pictograms.Length; i++)
				{
					SymbolDescription sDesc = _data.Pictograms[i];
					// The result is assigned back because the struct is passed by value.
					sDesc = AdaptSize(i, sDesc);
					sDesc.HotSpot = new PointF(50, 50); // centered pictogram
					drawManager.SetupSymbol(i, sDesc, _owner.Project);
					pictogramSizes[i] = drawManager.GetSymbolPixelSize(i);
				}
			}		
		}

        /// <summary>
        /// Hit-tests region queries with one point per object: the grid origin converted back to
        /// geo coordinates. The action runs once per object.
        /// </summary>
        public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
        {
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			IndividualRenderer	iRenderer	= GetObjectRenderer();
			if (_data.DrawObjects && iRenderer != null)
			{
				iRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
				return;
			}

			// Use as well as marker whether the symbols are already initialized since this depends on whether the columns exist
			bool			symbolsInited			= false;

			// Get the correct projection and transformatioF
			IProjection		proj	= drawManager.Projection;
			Transformation	tf		= drawManager.Transformation;

			// Arrays of the pictogram visibility and the columns referenced
			bool[]			visState	= new bool[_data.ColumnIDs.Length];
			Column[]		columns		= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);

			IList<SymbolDescription> irSymbols = null;
			IndividualRenderer	irRenderer	= null;
			SizeF[]				pictogramSizes = new SizeF[_data.Pictograms.Length];
			if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual))
			{
				foreach (ILayerRenderer l in _mapLayer.Renderers)
				{
					IBackendRenderer r = (IBackendRenderer)l;
					if (r is IndividualRenderer)
					{
						irRenderer = (IndividualRenderer)r;
						// Retrieve the symbols used by the i r and initialize the grid for it
						float	effectiveScale		= Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, drawManager.SkinItem, _mapLayer);
						irSymbols					= irRenderer.GetSymbols(drawManager.SkinItem as MapItem, effectiveScale);
						pictogramSizes				= new SizeF[_data.Pictograms.Length * irRenderer.SymbolCount];
						break;
					}
				}
			}
            // Get the area clipping of the drawing manager
			RectF			rect		= tf.ApplyForward(proj.Project(geoBox), true);
			
			// Now process the symbols as in the color renderer
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Check whether the object is visible - Columns may be inactive
				if (_layer.IsDeletedOrGrouped_Impl(i) || (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(i)))
					continue;

				// Check whether the pictogram is visible - in this case adjust the alignment
				ContentAlignment	alignment	= _data.PictogramAlignment;

				// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
				Point	pos;
				if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
					pos					= iRenderer.GetAnchorPoint(i, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(i), ref alignment, drawManager.SkinItem, drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint);
				else
				{
					PointF	orgPos		= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
					pos					= new Point((int)orgPos.X, (int)orgPos.Y);
					alignment			= ContentAlignment.MiddleCenter;
				}
				// Draw only the pictograms in the visible part
				if (!rect.IsPointInsideL(pos))
					continue;

				// Get the real visibilities of the pictograms
				int			pictCount		= 0;
				SizeF		maxPictSize		= new SizeF(0, 0);
				for (int j = 0; j < columns.Length; j++)
				{
					if (columns[j] == null)			
						continue;
					if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(i))
						visState[j]	= false;
					else
					{
						visState[j]	= false;
						if (columns[j].Type == ColumnType.Text && !columns[j][i].Equals(""))
							visState[j]	= true;
						else if (columns[j].GetValueAsDecimal(i) != 0)
							visState[j]	= true;
					}
					if (visState[j])
					{
						pictCount++;
						if (!symbolsInited)
						{
							InitSymbols(drawManager, irSymbols, pictogramSizes);
							symbolsInited = true;
						}
						// since the pictograms may have different sizes we have to determine the maximal size of the visible pictograms
						// also this has to be done on the pixel level since this is the initial stage
						if ((_layer.Type == LayerType.Point) && (_data.SizeStagger.Type == SizeStaggerType.UseIndividual) && (irSymbols != null))
						{
							int symbolIndex = irRenderer.GetSymbolIndex(i);
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height);
						} 
						else
						{
							maxPictSize.Width = Math.Max(maxPictSize.Width,	pictogramSizes[j].Width);
							maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
						}
					}
				}
				// If there are no visible pictograms here we can exit this step
				if (pictCount == 0)
					continue;

				// Get the size of a pictogram in layout - add a 10% surrounding space
				maxPictSize.Width *= 1.1f; maxPictSize.Height *= 1.1f;
				// Compute the size footprint of the column and setup the positions
				int		     nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
				int		     nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
				// Convert the point of a point layer into layout coordinates
				PointF	     layP			= drawManager.LDC.FromLayoutToClipBoxPixel_Float(new PointF(pos.X, pos.Y));

				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.TopCenter:
						layP.X				-= 0.5f * (nCols - 1) * maxPictSize.Width;
						break;
					case ContentAlignment.BottomRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.TopRight:
						layP.X				+= 0.5f * maxPictSize.Width;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.TopLeft:
						layP.X				-= (nCols - 0.5f) * maxPictSize.Width;
						break;
				}
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
					case ContentAlignment.BottomLeft:
						layP.Y				+= 0.5f * maxPictSize.Height;
						break;
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.MiddleLeft:
						layP.Y				-= 0.5f * (nRows - 1) * maxPictSize.Height;
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
					case ContentAlignment.TopLeft:
						layP.Y				-= (nRows - 0.5f) * maxPictSize.Height;
						break;
				}

				// Convert the coordinates into layout
				Point	p_L		= drawManager.LDC.FromClipBoxPixelToLayout(new Point((int)layP.X, (int)layP.Y));
			
	            // Only this single point is tested, not the whole grid area, so objects whose grid
	            // only partly overlaps the region may be missed.
	            if (drawManager.GeoPointInsideRegion(proj.Unproject(tf.ApplyBackward(new PointF(p_L.X,p_L.Y)))))
	            {
        	        action(i);
	            }
			}
        }

        /// <summary>
        /// Returns the union of the pictogram grids in layout coordinates, where Y grows upward, so
        /// the signs of the vertical offsets are reversed compared with the pixel-space draw code.
        /// </summary>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
		{
			/* This is done in the layout coordinate system! Since the lower layers do it in the same manner it should be consistent */

			// Initialize the bounding box
			RectF			bbox		= new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

			// Natively supporting renderers are excluded for invisible items since we don't have events to register for them
			int[] sortedIndices;
			if (keyList == null)
			{
				sortedIndices = null;
			}
			else
			{
				// Cloned before sorting so the caller's key list keeps its order; the sort is
				// needed for the binary search below.
				sortedIndices = (int[]) keyList.Clone();
				Array.Sort(sortedIndices);
			}

			// Include the dot renderers maximal circle size - this is a real hack...
			// This has to be done anyway since it serves for autocenter purposes when it is enabled!
			IndividualRenderer	iRenderer	= GetObjectRenderer();
			// When objects are drawn, their extent counts too, for example the largest dot size.
			if (_data.DrawObjects && iRenderer != null)
				bbox					= bbox.CombineL(iRenderer.GetFitRectangle(onlySelected, skinItem, ulv, keyList));

			// Arrays of the pictogram visibility and the columns referenced
			bool			symbolsInited	= false;		// whether symbol sizes were computed
			bool[]			visState		= new bool[_data.ColumnIDs.Length];
			Column[]		columns			= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);
			Size[]			pictogramSizes	= new Size[_data.Pictograms.Length]; 
				
			// Now process the symbols as in the color renderer
			Map				map				= skinItem.Map as Map;
			Transformation	tf				= map.Transformation;
			IProjection		proj			= map.Projection;
			Point			refPoint		= map.CentralPoint;
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Check whether the object is visible - Columns may be inactive
				if (_layer.IsDeletedOrGrouped_Impl(i) || !_mapLayer.IsObjectVisible_Impl(i))
					continue;

				// Check whether we include the symbol at all - allow sorting for optimizing to be optional
				if (onlySelected && !ulv.IsSelected_Unsorted(i))
					continue;
				if (sortedIndices != null && Array.BinarySearch(sortedIndices, _layer.UnsortedIndexToKey_Impl(i))<0)					
					continue;

				// Check whether the pictogram is visible - in this case adjust the alignment
				ContentAlignment	alignment	= _data.PictogramAlignment;

				// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
				Point				pos;
				if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
					pos						= iRenderer.GetAnchorPoint(i, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(i), ref alignment, skinItem, proj, tf, refPoint);
				else
				{
					PointF	orgPos			= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
					pos						= new Point((int)orgPos.X, (int)orgPos.Y);
					alignment				= ContentAlignment.MiddleCenter;
				}

				int			pictCount		= 0;
				Size		maxPictSize		= new Size(0, 0);
				for (int j = 0; j < columns.Length; j++)
				{
					if (columns[j] == null)			
						continue;

					
					if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(i))
						visState[j]	= false;
					else
					{
						visState[j]	= false;
						if (columns[j].Type == ColumnType.Text && !columns[j][i].Equals(""))
							visState[j]	= true;
						else if (columns[j].GetValueAsDecimal(i) != 0)
							visState[j]	= true;
					}
					if (visState[j])
					{
						// Add the current visible symbols - this is used for the column computation
						pictCount++;
						// A) Initialize the symbols once such that we know which pictograms cover how much size in layout. This is needed since pictograms may have absolute size while others may have zoom size settings. So the maximal size of pictograms may be different for different view scales.						
						if (!symbolsInited)
						{
							for (int k = 0; k < _data.Pictograms.Length; k++)
							{
								SymbolDescription sd		= _data.Pictograms[k];
								sd.HotSpot					= new PointF(50, 50); // centered pictogram
								// Layout sizes here come from GetMaxDrawOffset_Symbol and do not
								// include the size stagger.
								pictogramSizes[k]			= GetMaxDrawOffset_Symbol(ref sd, tf, proj, refPoint).SizeL;
							}
							symbolsInited = true;
						}
						// B) Compare the sizes of the current pictogram with the maximum currently in the grid and enlarge if necessary
						maxPictSize.Width = Math.Max(maxPictSize.Width, pictogramSizes[j].Width);
						maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
					}
				}
				// If there are no visible pictograms here we can exit this step
				if (pictCount == 0)
					continue;
				// Get the size of a pictogram in layout - add a 10% surrounding space
				maxPictSize.Width = (int)(maxPictSize.Width * 1.1f); maxPictSize.Height = (int)(maxPictSize.Height * 1.1f);
				// Compute the size footprint of the column and setup the positions
				int		nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
				int		nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.TopCenter:
						pos.X			-= (int)(0.5f * (nCols - 1) * maxPictSize.Width);
						break;
					case ContentAlignment.BottomRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.TopRight:
						pos.X			+= maxPictSize.Width / 2;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.TopLeft:
						pos.X			-= (int)((nCols - 0.5f) * maxPictSize.Width);
						break;
				}
				switch (alignment)
				{
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
					case ContentAlignment.BottomLeft:
						pos.Y			-= maxPictSize.Height / 2;
						break;
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.MiddleLeft:
						pos.Y			+= (int)(0.5f * (nRows - 1) * maxPictSize.Height);
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
					case ContentAlignment.TopLeft:
						pos.Y			+= (int)((nRows - 0.5f) * maxPictSize.Height);
						break;
				}
				int		curCol		    = 0;
				int		curRow		    = 0;
				// Now we have to retrieve the symbol footprints
				for (int j = 0; j < _data.Pictograms.Length; j++)
				{
					// check whether the pictogram is visible
					if (!visState[j])
						continue;

					// determine the graphical coordinates
					Point graphP	 = new Point(pos.X + curCol * maxPictSize.Width, pos.Y - curRow  * maxPictSize.Height);
					// increment the grid coordinates
					curCol++;
					if (curCol >= nCols)
					{
						curCol = 0;
						curRow++;
					}
					// Swap the y coordinates  - since the original layout coordinates were left bottom
					bbox					= bbox.CombineL(new RectF(graphP.X - 0.5f * pictogramSizes[j].Width, graphP.Y + 0.5f * pictogramSizes[j].Height,
																		   graphP.X + 0.5f * pictogramSizes[j].Width, graphP.Y - 0.5f * pictogramSizes[j].Height));
				}
			}
			return bbox;
		}

		// This method has to be done since the i r might have larger symbols hidden.
		// This code is an excerpt of code in DrawPixelSymbol_Impl(int pixelIndex, PointF pixelCoordinates, int overrideSize, int geoSize, out int drawSize)
		// of LP --> must be changed also there on changes in spec!
		private RECTANGLE GetMaxDrawOffset_Symbol(ref SymbolDescription symbol, Transformation transf, IProjection proj, Point refPoint)
		{
			// The symbol bounds may be loaded from the project below, so the owner is read-locked
			// for the whole computation.
			_owner.ReadLock();
			RECTANGLE		sdSize		= new RECTANGLE(0, 0, 0, 0);

			// Compute size on pixel (but consider the fixation)
			float	drawSize	= symbol.Size;
			// Zoom-fixed symbols scale with the map. Example: scale factors 2 and 8 give sqrt(16)
			// = 4, so size 5 becomes 20 before it is clamped to MinSize..MaxSize.
			if (symbol.Fixation == SizeFixationType.Geo)
			{
				drawSize		*= (float)Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor));
				if(drawSize < symbol.MinSize)
					drawSize	= symbol.MinSize;
				if(drawSize > symbol.MaxSize)
					drawSize	= symbol.MaxSize;
			}

			// Compute symbol padding and update size accordingly
			if (drawSize >= 2.0)
			{
				// The pictogram is always centered
				PointF hotSpot =  new PointF(50, 50);

				// Load the bounds if they are not valid
				if (!symbol.OriginalBoundsValid)
					((Project)_owner.Project).LoadSymbolBounds(ref symbol);
				
				// Compute real size in pixels
				RectangleF	tmpSymb		= symbol.OriginalBounds;
				int			width		= (int)tmpSymb.Width;
				int			height		= (int)tmpSymb.Height;

				// Below we also have to define a clipping box and either set it to the eliminated
				// part or refine it to mark this part as needing clipping.
				float		qDx			= hotSpot.X / 100.0f;
				float		qDy			= hotSpot.Y / 100.0f;
				// The longer side of the original bounds is set to drawSize and the other side
				// keeps the aspect ratio. Example: bounds 200 x 100 at drawSize 20 give width 20
				// and height 10.
				if (width > height)
				{
					height				= (int)(height * drawSize / width);
					width				= (int)drawSize;
				}
				else
				{
					width				= (int)(width * drawSize / height);
					height				= (int)drawSize;
				}
				// With the hot spot at 50/50 this is centred, and Y runs top-positive. Example: 20
				// x 10 gives -10..10 horizontally and 5..-5 vertically.
				RectF		pixelRect	= new RectF(-qDx * width, qDy * height, (1f - qDx) * width, (qDy - 1f) * height);
				sdSize						= sdSize.CombineL(new RECTANGLE(pixelRect));
			}

			return sdSize;
		}

		// This method has to be done since the i r might have larger symbols hidden.
		// This code is an excerpt of code in DrawPixelSymbol_Impl(int pixelIndex, PointF pixelCoordinates, int overrideSize, int geoSize, out int drawSize)
		// of LP --> must be changed also there on changes in spec!
		public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
		{
			// NOTE: This supports results outside of the drawing rectangle, GetFitRectangle does not support it!
			if (_data.Pictograms.Length == 0)
				// We have no symbols ...
				return new RECTANGLE(0,0,0,0);

			// Compute the maximum fragments for each pictogram
			int						iXMax		= 0;
			int						iYMax		= 0;
			IndividualRenderer		ir			= null;
			foreach (var renderer in _mapLayer.Renderers)
			{
				IBackendRenderer r = (IBackendRenderer)renderer;
				if (r is IndividualRenderer)
				{
					ir							= (IndividualRenderer)r;
					break;
				}
			}
			
			// Check whether to use scale change with ir
			if (_layer.Type == LayerType.Point && _data.SizeStagger.Type == SizeStaggerType.UseIndividual && ir != null)
			{
				// Use the size of the individual renderer to get the maximal diameter of the individual symbol
				float				cScale		= Map.CalcScale(proj, transf, refPoint, skinItem, _mapLayer);
				for (int j = 0; j < ir.SymbolCount; j++)
				{
					// We use this since the symbols are scaled individually based on what the IR is currently using - after finishing, the inidivualized symbol is applied.
					SymbolDescription symb	= ir.GetSymbols((MapItem) skinItem, cScale)[j];
					// Get the maximal actual drawing offsets of the symbol
					RECTANGLE	offset		= GetMaxDrawOffset_Symbol(ref symb, transf, proj, refPoint);
					iXMax					= Math.Max(iXMax, offset.AbsWidth);
					iYMax					= Math.Max(iYMax, offset.AbsHeight);
				}
				// Compute the number of columns per pictogram - note that the order of drawing is column (x) wise, i.e. first column of pictograms in first row, second column of pictograms in first row,...,first column of pictograms in second row, second column of pictograms in second row,... So we have to multiply the single bounding rectangle.
				int					irCols		= (int)Math.Ceiling(Math.Sqrt(ir.SymbolCount));
				int					irRows		= (int)Math.Ceiling(1.0 * ir.SymbolCount / irCols);
				
				// Create the absolute maximum drawing rectangle		
				return new RECTANGLE(-irCols * iXMax, irRows * iYMax, irCols * iXMax, -irRows * iYMax);
			}
			// Retrieve the maximal footprint
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				// Compute the maximal footprint of each symbol
				RECTANGLE		offset		 = GetMaxDrawOffset_Symbol(ref _data.Pictograms[i], transf, proj, refPoint);
				iXMax						= Math.Max(iXMax, offset.AbsWidth);
				iYMax						= Math.Max(iYMax, offset.AbsHeight);
			}
					
			// Compute the number of columns per pictogram - note that the order of drawing is column (x) wise, i.e. first column of pictograms in first row, second column of pictograms in first row,...,first column of pictograms in second row, second column of pictograms in second row,... So we have to multiply the single bounding rectangle.
			int						nCols		= (int)Math.Ceiling(Math.Sqrt(_data.Pictograms.Length));
			int						nRows		= (int)Math.Ceiling(1.0 * _data.Pictograms.Length / nCols);
				
			// Create the absolute maximum drawing rectangle		
			return new RECTANGLE(-nCols * iXMax, nRows * iYMax, nCols * iXMax, -nRows * iYMax);
		}

		public IProjectMember Owner { get { return _owner; } }
		public IMapLayer MapLayer { get { return _mapLayer; } }
		public ILayer ReferencedLayer { get { return null; } }

		/// <summary>
		/// Byte count written after the type code by SaveTo. It must equal what SaveTo writes after
		/// that length field: the fixed header, the title and subtitle bytes, and per pictogram 4
		/// bytes column ID, 4 bytes caption length, the caption bytes and the fixed symbol record.
		/// </summary>
		public unsafe int GetDataSize(object exportHints)
		{
			int	length		= sizeof(RGX_PictogramRenderer);			// restructured contents
			length			+= Encoding.UTF8.GetByteCount(_data.LegendTitle);
			length			+= Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			for (int i = 0; i < _data.Pictograms.Length; i++)
				length		+= 8 + Encoding.UTF8.GetByteCount(_data.PictogramCaptions[i]) + sizeof(RGX_SymbolDescription);	// column id, caption and the symbol description

			return length;
		}

		/// <summary>
		/// Layout: type, length, header, title bytes, subtitle bytes, then per pictogram the column
		/// ID, caption length, caption and symbol. LoadData(BinaryReader, ...) reads in exactly
		/// this order.
		/// </summary>
		public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			bw.Write(Type);
			bw.Write(GetDataSize(exportHints));

			RGX_PictogramRenderer	rgx			= new RGX_PictogramRenderer();
			rgx.AdjustLegendAutomatically		= (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
			rgx.AlignPictograms					= (byte)(_data.AlignPictograms ? 1 : 0);
			rgx.DrawObjects						= (byte)(_data.DrawObjects ? 1 : 0);
			// Stored in one byte, so values above 255 wrap.
			rgx.LegendColumns					= (byte)_data.LegendColumns;
			// Default fonts are written; the legend fonts themselves are not part of this
			// renderer's data.
			rgx.LegendItemFont					= new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont				= new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendTitleFont					= new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.PictogramAlignment				= Tools.ToByteCode(_data.PictogramAlignment);
			rgx.PictogramCount					= _data.Pictograms.Length;
			rgx.ShowLegendObjectCounts			= (byte)(_data.ShowLegendObjectCounts ? 1 : 0);

			byte[]					titleData	= Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[]					subData		= Encoding.UTF8.GetBytes(_data.LegendSubtitle);

			// The lengths have to be in the header because the reader takes the strings right
			// after it.
			rgx.SubtitleLength					= subData.Length;
			rgx.TitleLength						= titleData.Length;
			rgx.WriteTo(bw);
			bw.Write(titleData);
			bw.Write(subData);
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				bw.Write(_data.ColumnIDs[i]);
				byte[]				columnName	= Encoding.UTF8.GetBytes(_data.PictogramCaptions[i]);
				bw.Write(columnName.Length);
				bw.Write(columnName);
				RGX_SymbolDescription	sd		= new RGX_SymbolDescription(_data.Pictograms[i], _layer.Project);
				sd.WriteTo(bw);
			}
		}

		/// <summary>
		/// A deep copy makes the snapshot independent of later changes.
		/// </summary>
		public IMemento CreateMemento() 
		{ 
			Memento m = new Memento();
			m.Data = _data.DeepClone(); 
			return m;
		}

		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{ }

		public void RestoreState(IMemento memento)
		{			
			// The snapshot's data object itself is taken over, without copying.
			_data						= ((Memento)memento).Data;
		}

		public long GetBaseOffset(int blockCode)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Remaps bound symbol keys to the keys they received on import. A key missing from the
		/// table throws.
		/// </summary>
		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				if(_data.Pictograms[i].IsBound)
					_data.Pictograms[i].SymbolKey		= Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[Tools.GetIntKey(_data.Pictograms[i].SymbolKey)]);
			}
		}

		/// <summary>
		/// Binds unbound symbols first so every pictogram has a key, then exports each key only
		/// once across all renderers that share exportedKeyTable.
		/// </summary>
		public virtual void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
		{
			exportHints							= null;

			if (destination == null)
				return;

			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				SymbolDescription	symbol		= _data.Pictograms[i];
					
				if(!symbol.IsBound)
				{
					_owner.Project.BindSymbol(ref symbol);
					// required due to the structures on the stack: the bound copy has to be written back into the array
					_data.Pictograms[i]			= symbol;
				}

				if (!exportedKeyTable.ContainsKey(symbol.SymbolKey))
				{
					((Project)_owner.Project).ExportResource(symbol.SymbolKey, destination);
					exportedKeyTable[symbol.SymbolKey]	= null;
					if (exportedMembers != null)
						exportedMembers.Add((IProjectMember)_owner.Project.GetResource(symbol.SymbolKey));
				}
			}
		}

		public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		public long WriteBackInternalOffset
		{
			get { return _writeBackInternalOffset; }
			set { _writeBackInternalOffset = value;}
		}

		public void Revert()
		{
			Dispose();
		}

		public bool AllowLabel(int unsortedObjectIndex)
		{
			// If the objects are not visible we don't have a barrier!
			return true;
		}

		/// <summary>
		/// Anchor for labels. MiddleCenter or non-optimised requests go to the individual renderer,
		/// so its presence is assumed here. Otherwise the label is placed on the matching edge or
		/// corner of the pictogram block.
		/// </summary>
		public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
		{
			IndividualRenderer	iRenderer	= GetObjectRenderer();
			if (alignment == ContentAlignment.MiddleCenter || lpt != LabelPositionType.Aligned)
			{
				return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
			}


			// Check whether the pictogram is visible - in this case adjust the alignment
			if (_layer.Type == LayerType.MultiPoint && _data.AlignPictograms && _data.DrawObjects)
			{
				switch (_data.PictogramAlignment)
				{
					case ContentAlignment.TopCenter:
						if (alignment == ContentAlignment.BottomLeft || alignment == ContentAlignment.BottomCenter || alignment == ContentAlignment.BottomRight)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.BottomCenter:
						if (alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.TopCenter || alignment == ContentAlignment.TopRight)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.TopLeft:
						if (alignment != ContentAlignment.TopLeft && alignment != ContentAlignment.TopCenter && alignment != ContentAlignment.MiddleLeft)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.TopRight:
						if (alignment != ContentAlignment.TopRight && alignment != ContentAlignment.TopCenter && alignment != ContentAlignment.MiddleRight)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.BottomLeft:
						if (alignment != ContentAlignment.BottomLeft && alignment != ContentAlignment.BottomCenter && alignment != ContentAlignment.MiddleLeft)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.BottomRight:
						if (alignment != ContentAlignment.BottomRight && alignment != ContentAlignment.BottomCenter && alignment != ContentAlignment.MiddleRight)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.MiddleLeft:
						if (alignment == ContentAlignment.TopRight || alignment == ContentAlignment.MiddleRight || alignment == ContentAlignment.BottomRight)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;

					case ContentAlignment.MiddleRight:
						if (alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.MiddleLeft || alignment == ContentAlignment.BottomLeft)
							return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
						break;
				}
			}


			// Arrays of the pictogram visibility and the columns referenced
			bool			symbolsInited	= false;		// whether symbol sizes were computed
			bool[]			visState		= new bool[_data.ColumnIDs.Length];
			Column[]		columns			= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i]					= (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);

			// Assign IR Symbol if necessary
			IndividualRenderer	irRenderer	= null;
			foreach (var renderer in _mapLayer.Renderers)
			{
				IBackendRenderer r = (IBackendRenderer)renderer;
				if (r is IndividualRenderer)
				{
					irRenderer = (IndividualRenderer)r;
					break;
				}
			}
			Size[]			pictogramSizes	= pictogramSizes = new Size[_data.Pictograms.Length];
			if (_layer.Type == LayerType.Point && _data.SizeStagger.Type == SizeStaggerType.UseIndividual && irRenderer != null)
			{
				pictogramSizes				= new Size[_data.Pictograms.Length * irRenderer.SymbolCount];
			}

			// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
			// Convert the point of a point layer into layout coordinates
			Point	pos;
			ContentAlignment	pictAlignment	= _data.PictogramAlignment;
			if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
				pos					= iRenderer.GetAnchorPoint(unsortedObjectIndex, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedObjectIndex), ref pictAlignment, skinItem, proj, tf, centralPoint);
			else
			{
				PointF	orgPos				= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(unsortedObjectIndex)));
				pos							= new Point((int)orgPos.X, (int)orgPos.Y);
				pictAlignment				= ContentAlignment.MiddleCenter;
			}

			// Get the real visibilities of the pictograms and either get the ir symbol sizes of set default sizes depending on configuration
			int			pictCount			= 0;
			Size		maxPictSize			= new Size(0, 0);
			for (int j = 0; j < columns.Length; j++)
			{
				if (columns[j] == null)			
					continue;

				
				if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(unsortedObjectIndex))
					visState[j]	= false;
				else
				{
					visState[j]	= false;
					if (columns[j].Type == ColumnType.Text && !columns[j][unsortedObjectIndex].Equals(""))
						visState[j]	= true;
					else if (columns[j].GetValueAsDecimal(unsortedObjectIndex) != 0)
						visState[j]	= true;
				}
				if (visState[j])
				{
					// Add the current visible symbols - this is used for the column computation
					pictCount++;
					// A) Initialize the symbols once such that we know which pictograms cover how much size in layout. This is needed since pictograms may have absolute size while others may have zoom size settings. So the maximal size of pictograms may be different for different view scales.						
					if (!symbolsInited)
					{
						// Retrieve the size of the symbols
						if (_layer.Type == LayerType.Point && _data.SizeStagger.Type == SizeStaggerType.UseIndividual && irRenderer != null)
						{
							int		symbolIndex		= irRenderer.GetSymbolIndex(unsortedObjectIndex);
							float	effectiveScale	= Map.CalcScale(proj, tf, centralPoint, skinItem, _mapLayer);
							SymbolDescription sd	= irRenderer.GetSymbols((MapItem)skinItem, effectiveScale)[symbolIndex];
							Size	symbolSize		= GetMaxDrawOffset_Symbol(ref sd, tf, proj, centralPoint).SizeL;
							for (int k = 0; k < _data.Pictograms.Length; k++)
								pictogramSizes[k * irRenderer.SymbolCount + symbolIndex]	= symbolSize;
						}
						else
						{
							for (int k = 0; k < _data.Pictograms.Length; k++)
							{
								SymbolDescription sd	= _data.Pictograms[k];
								sd.HotSpot				= new PointF(50, 50); // centered pictogram
								sd = AdaptSize(k, sd);
								pictogramSizes[k]		= GetMaxDrawOffset_Symbol(ref sd, tf, proj, centralPoint).SizeL;
							}
						}
						symbolsInited = true;
					}

					// since the pictograms may have different sizes we have to determine the maximal size of the visible pictograms
					// also this has to be done on the pixel level since this is the initial stage
					if (_layer.Type == LayerType.Point && _data.SizeStagger.Type == SizeStaggerType.UseIndividual && irRenderer != null)
					{
						int symbolIndex 			= irRenderer.GetSymbolIndex(unsortedObjectIndex);
						maxPictSize.Width = Math.Max(maxPictSize.Width, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Width);
						maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j * irRenderer.SymbolCount + symbolIndex].Height);
					} 
					else
					{
						maxPictSize.Width = Math.Max(maxPictSize.Width, pictogramSizes[j].Width);
						maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
					}
				}
			}

			// If there are no visible pictograms here we can exit this step
			if (pictCount == 0)
				return iRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);

			// Get the size of a pictogram in layout - add a 10% surrounding space
			maxPictSize.Width = (int)(maxPictSize.Width * 1.1f); maxPictSize.Height = (int)(maxPictSize.Height * 1.1f);
			// Compute the size footprint of the column and setup the positions
			int		nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
			int		nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
			switch (pictAlignment)
			{
				case ContentAlignment.BottomCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.TopCenter:
					pos.X				-= (int)(0.5f * (nCols - 1) * maxPictSize.Width);
					break;
				case ContentAlignment.BottomRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.TopRight:
					pos.X				+= maxPictSize.Width / 2;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.TopLeft:
					pos.X				-= (int)((nCols - 0.5f) * maxPictSize.Width);
					break;
			}
			switch (pictAlignment)
			{
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
				case ContentAlignment.BottomLeft:
					pos.Y				-= maxPictSize.Height / 2;
					break;
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.MiddleLeft:
					pos.Y				+= (int)(0.5f * (nRows - 1) * maxPictSize.Height);
					break;
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
				case ContentAlignment.TopLeft:
					pos.Y				+= (int)((nRows - 0.5f) * maxPictSize.Height);
					break;
			}
			// Now we have the pictogram block - get the bounding rectangle
			// Swap the y coordinates  - since the original layout coordinates were left bottom
			RECTANGLE	bbox			= new RECTANGLE((int)(pos.X - 0.5f * maxPictSize.Width), (int)(pos.Y + 0.5f * maxPictSize.Height), 
															   (int)(pos.X + (nCols - 0.5f) * maxPictSize.Width), (int)(pos.Y - (nRows - 0.5f) * maxPictSize.Height));
			switch (alignment)
			{
				case ContentAlignment.TopLeft:
					return new Point(bbox.Left, bbox.Top);
				case ContentAlignment.TopCenter:
					return new Point((bbox.Left + bbox.Right) / 2, bbox.Top);
				case ContentAlignment.TopRight:
					return new Point(bbox.Right, bbox.Top);
				case ContentAlignment.MiddleLeft:
					return new Point(bbox.Left, (bbox.Top + bbox.Bottom) / 2);
				case ContentAlignment.MiddleCenter:
					break;
				case ContentAlignment.MiddleRight:
					return new Point(bbox.Right, (bbox.Top + bbox.Bottom) / 2);
				case ContentAlignment.BottomLeft:
					return new Point(bbox.Left, bbox.Bottom);
				case ContentAlignment.BottomCenter:
					return new Point((bbox.Left + bbox.Right) / 2, bbox.Bottom);
				case ContentAlignment.BottomRight:
					return new Point(bbox.Right, bbox.Bottom);
				default:
					break;
			}			
			// MiddleCenter and any unknown value use the block centre.
			return new Point((bbox.Left + bbox.Right) / 2, (bbox.Top + bbox.Bottom) / 2);
		}

		/// <summary>
		/// Converts pictogram sizes between layout-fixed and zoom-fixed. A memento is saved before
		/// the first change; later calls in the same transaction may save again.
		/// </summary>
		public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				SymbolDescription sd = _data.Pictograms[i];
				if (symbolsAreLayout)
				{
					if (sd.Fixation != SizeFixationType.Layout)
					{
						ta.SaveObjectMemento(this);
						sd.Size = (float)_mapLayer.Map.GeoToLayout(sd.Size);
						sd.Fixation = SizeFixationType.Layout;
						_data.Pictograms[i] = sd;
					}
				}
				else
				{
					if (sd.Fixation != SizeFixationType.Geo)
					{
						ta.SaveObjectMemento(this);
						// MinSize and MaxSize are widened so the current size lies inside the
						// clamp range used for zoom symbols.
						sd.MinSize = Math.Min(sd.MinSize, sd.Size);
						sd.MaxSize = Math.Max(sd.MaxSize, sd.Size);
						sd.Size = (float)_mapLayer.Map.LayoutToGeo(sd.Size);
						sd.Fixation = SizeFixationType.Geo;
						_data.Pictograms[i] = sd;
					}				
				}
			}
		}



        /// <summary>
        /// Deregistering first stops pending events from reaching a renderer whose data is already
        /// null.
        /// </summary>
        public void Dispose()
		{
			DeregisterEvents();
			_data = null;
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer also deregisters, so event hub entries do not outlive an undisposed
		/// renderer.
		/// </summary>
		~PictogramRenderer()
		{
			if (!_disposed)
				Dispose();
		}




		// Update the legend if the pictogram renderer has automatic legend update sent it
		private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
		{
			// Reacts only after the rename, when the new name can be read.
			if (postEvent)
				LegendUpdate();
		}

		/// <summary>
		/// Regenerates the texts only in automatic mode. The events around it let the legend
		/// redraw, and they use the current transaction because they are called from an event.
		/// </summary>
		public bool LegendUpdate()
		{
			if (_data.AdjustLegendAutomatically == true)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);	
				UpdateLegendAutoText();
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
				return true;
			}
			return false;
		}


		/// <summary>
		/// Each accessor follows the same pattern: a disposed check, its own transaction, and a
		/// lock. Setters return early when nothing changes, so no undo step or event is produced.
		/// </summary>
		public bool AdjustLegendAutomatically
		{
			get
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction(null);

				try 
				{
					_owner.ReadLock(ta);
					return _data.AdjustLegendAutomatically;
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");

				try 
				{
					_owner.WriteLock(ta);
					if (value == _data.AdjustLegendAutomatically)	// nothing's changed
                        return;	
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);									    
					_data.AdjustLegendAutomatically			= value;
					// Turning automatic mode on rebuilds the texts at once.
					if (value)
						UpdateLegendAutoText();
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
		}

		public bool ShowLegendObjectCount
		{
			get
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction(null);

				try 
				{
					_owner.ReadLock(ta);
					return _data.ShowLegendObjectCounts;
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction("TA_SetShowLegendObjectCount");

				try 
				{
					_owner.WriteLock(ta);
					if (value == _data.ShowLegendObjectCounts)	// nothing's changed
                        return;	
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);									    
					_data.ShowLegendObjectCounts	= value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
		}

		public string LegendTitle
		{
			get
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction(null);

				try 
				{
					_owner.ReadLock(ta);
					return _data.LegendTitle;
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");

				try 
				{
					_owner.WriteLock(ta);
					// Null is stored as an empty string because saving and UTF-8 size counting
					// expect a non-null title.
					if (value == null) value = "";
					if (value.Equals(_data.LegendTitle))	// nothing's changed
                    return;	
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);	
					_data.AdjustLegendAutomatically = false;		// Turn automatic text computation off, since it would overwrite the custom text when the label expressions change.	
				    _data.LegendTitle				= value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
		}

		public string LegendSubtitle
		{
			get
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction(null);

				try 
				{
					_owner.ReadLock(ta);
					return _data.LegendSubtitle;
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");

				try 
				{
					_owner.WriteLock(ta);
					if (value == null) value = "";
					if (value.Equals(_data.LegendSubtitle))	// nothing's changed
                    return;	
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = false;		// Turn automatic text computation off, since it would overwrite the custom text when the label expressions change.		
				    _data.LegendSubtitle		    = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
		}

		public int LegendColumns
		{
			get
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction(null);

				try 
				{
					_owner.ReadLock(ta);
					return _data.LegendColumns;
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");

				try 
				{
					_owner.WriteLock(ta);
					// Values below 1 are raised to 1.
					if (value < 1) value = 1;
					if (value == _data.LegendColumns)	// nothing's changed
                    return;	
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.LegendColumns	= value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				} 
				catch 
				{
					_owner.RollbackTransaction();
					throw;
				} 
				finally 
				{
					_owner.CommitTransaction();
				}
			}
		}


		/// <summary>
		/// Builds the setter used by the legend editor. Field -2 is the title, -1 the subtitle, and
		/// 0 and up a pictogram caption whose '#'-separated line is given by part. Out-of-range
		/// fields or parts give null, meaning not editable.
		/// </summary>
		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field, int part)
		{
			if (field >= _data.PictogramCaptions.Length)
				return null;
			if (field < -2)
				return null;
			// This one is the legend block of the objects title
			if (field == -2)
				return (string newText) =>
						   {
							   if (_disposed)
								   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

							   Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");

							   try
							   {
								   _owner.WriteLock(ta);
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
								   ta.SaveObjectMemento(this);
								   // Any manual edit turns automatic text off, otherwise the next
								   // column or layer rename would overwrite it.
								   _data.AdjustLegendAutomatically = false;
								   _data.LegendTitle = newText;
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
							   }
							   catch
							   {
								   _owner.RollbackTransaction();
								   throw;
							   }
							   finally
							   {
								   _owner.CommitTransaction();
							   }
						   };
			// This one is the legend block of the objects subtitle
			if (field == -1)
				return (string newText) =>
						   {
							   if (_disposed)
								   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

							   Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");

							   try
							   {
								   _owner.WriteLock(ta);
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
								   ta.SaveObjectMemento(this);
								   _data.AdjustLegendAutomatically = false;
								   _data.LegendSubtitle = newText;
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
							   }
							   catch
							   {
								   _owner.RollbackTransaction();
								   throw;
							   }
							   finally
							   {
								   _owner.CommitTransaction();
							   }
						   };
			// Split the current caption
			string[] splitText = _data.PictogramCaptions[field].Split('#');
			if (part < 0 || part >= splitText.Length)
				return null;
			// Return a "setter-delegate" which knows the actual field and line we need to update
			// replace the current objects caption
			return (string newText) =>
						   {
							   if (_disposed)
								   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

							   Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");

							   try
							   {
								   _owner.WriteLock(ta);
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
								   ta.SaveObjectMemento(this);
								   _data.AdjustLegendAutomatically = false;
								   // Splits again at call time because the caption may have
								   // changed since the delegate was created. If it now has fewer
								   // lines, the index can be out of range, and the transaction is
								   // rolled back.
								   string[] splitText2 = _data.PictogramCaptions[field].Split('#');
								   splitText2[part] = newText;
								   _data.PictogramCaptions[field] = String.Join("#", splitText2);
								   EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
							   }
							   catch
							   {
								   _owner.RollbackTransaction();
								   throw;
							   }
							   finally
							   {
								   _owner.CommitTransaction();
							   }
						   };
		}

        /// <summary>
        /// Builds the legend: title, subtitle, then a table with one row per pictogram, the symbol
        /// first and then one cell per caption line.
        /// </summary>
        public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			// Get the block collecting it all
            GroupLegendBlock block		= new GroupLegendBlock();
			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(String.Empty))
				block.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Title, StringAlignment.Near, CreateLegendTextCallback(-2, 0)));
			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(String.Empty))
				block.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Subtitle, StringAlignment.Near, CreateLegendTextCallback(-1, 0)));

			// Gather the lines of existing captions
			List<string[]>	contents	= new List<string[]>();
			int				colCountMax	= 0;
			for(int j = 0; j < _data.PictogramCaptions.Length; j++)
			{
				string	text		= _data.PictogramCaptions[j];

				// check for the object count being wanted
				if (_data.ShowLegendObjectCounts)
				{
					Column       col	= (Column)_layer.GetColumnByID(_data.ColumnIDs[j]);

					int	       sum	    = 0;
					if (col != null)
					{
						for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
						{
							if(_layer.IsDeletedOrGrouped_Impl(i) || (col.IsNullable_Impl && col.IsNull_Impl(i)) || !_mapLayer.IsObjectVisible_Impl(i))
								continue;

							if (col.Type == ColumnType.Text && !col[i].Equals(""))
								sum++;
							else if (col.GetValueAsDecimal(i) != 0)
								sum++;
						}
						// The count is added as an extra line because captions are split at '#'.
						// Example: "Shops" with 12 hits gives the lines "Shops " and " (12)".
						text		+= " # (" + sum + ")";
					}
				}

				// Split the current captions at found linefeeds "#" combined with max count for the size of the final block
				string[]	lines	= text.Split('#');
				colCountMax			= Math.Max(lines.Length, colCountMax);
				contents.Add(lines);
			}

			// One row per pictogram: the symbol followed by the caption lines
			TableLegendBlock	table = new TableLegendBlock(_data.PictogramCaptions.Length, colCountMax + 1, _data.LegendColumns);    
			block.AddChild(table);

			// Add a uniform symbol for all of them
			for (int j = 0; j < _data.PictogramCaptions.Length; j++)
			{
				// Legend symbols use the staggered size so they match the pictograms.
				table.SetChild(j, 0, new SymbolLegendBlock(AdaptSize(j, _data.Pictograms[j]), _owner.Project, true));

				// Add the caption which can be multiline, check whether we have captions and adjust if necessary (is the case for empty symbol renderers)
				for (int k = 0; k < contents[j].Length; k++)
					table.SetChild(j, k + 1, new TextLegendBlock(contents[j][k], LegendTextStyle.NormalTextCentered, StringAlignment.Near, CreateLegendTextCallback(j, k)));
			}

			return block;
		}



		public bool SupportsRectangle{ get { return true;} }
		/// <summary>
		/// Same grid as GetFitRectangle but for a single object, given by its unsorted index. If no
		/// pictogram is visible, the returned rectangle stays inverted, so IsPointInsideL cannot
		/// match it.
		/// </summary>
		public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
		{
			/* This is done in the layout coordinate system! Since the lower layers do it in the same manner it should be consistent */
			// Initialize the bounding box
			RectF			bbox			= new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

			// Arrays of the pictogram visibility and the columns referenced
			IndividualRenderer	iRenderer				= GetObjectRenderer();

			bool			symbolsInited	= false;		// whether symbol sizes were computed
			bool[]			visState		= new bool[_data.ColumnIDs.Length];
			Column[]		columns			= new Column[_data.ColumnIDs.Length];
			for (int i = 0; i < columns.Length; i++)
				columns[i]					= (Column)_layer.GetColumnByID(_data.ColumnIDs[i]);
			Size[]			pictogramSizes	= new Size[_data.Pictograms.Length]; 
				
			// Now process the symbols as in the color renderer
			Point			pos;
			ContentAlignment	alignment	= _data.PictogramAlignment;
			IMap			map			    = skinItem.Map;
			IProjection		proj			= map.Projection;
			Transformation	tf				= map.Transformation;
			Point			centralPoint	= map.CentralPoint;
			// Convert the point into layout coordinates - in case of area and line layer draw symbols at the centroid
			if(_layer.Type == LayerType.MultiPoint && _data.DrawObjects && _data.AlignPictograms)
				pos							= iRenderer.GetAnchorPoint(objectIndex, LabelPositionType.Aligned, _layer.GetGeoObjectCentroid_Unsorted_Impl(objectIndex), ref alignment, skinItem, proj, tf, centralPoint);
			else
			{
				PointF	orgPos				= tf.ApplyForward(proj.Project(_mapLayer.GetGeoAnchorPoint_Impl(objectIndex)));
				pos							= new Point((int)orgPos.X, (int)orgPos.Y);
				alignment					= ContentAlignment.MiddleCenter;
			}

			// Get the real visibilities of the pictograms
			int			pictCount			= 0;
			Size		maxPictSize		= new Size(0, 0);
			for (int j = 0; j < columns.Length; j++)
			{
				if (columns[j] == null)			
					continue;

				
				if (columns[j].IsNullable_Impl && columns[j].IsNull_Impl(objectIndex))
					visState[j]	= false;
				else
				{
					visState[j]	= false;
					if (columns[j].Type == ColumnType.Text && !columns[j][objectIndex].Equals(""))
						visState[j]	= true;
					else if (columns[j].GetValueAsDecimal(objectIndex) != 0)
						visState[j]	= true;
				}
				if (visState[j])
				{
					// Add the current visible symbols - this is used for the column computation
					pictCount++;
					// A) Initialize the symbols once such that we know which pictograms cover how much size in layout. This is needed since pictograms may have absolute size while others may have zoom size settings. So the maximal size of pictograms may be different for different view scales.						
					if (!symbolsInited)
					{
						for (int k = 0; k < _data.Pictograms.Length; k++)
						{
							SymbolDescription sd		= _data.Pictograms[k];
							sd.HotSpot					= new PointF(50, 50); // centered pictogram
							pictogramSizes[k]			= GetMaxDrawOffset_Symbol(ref sd, tf, proj, centralPoint).SizeL;
						}
						symbolsInited = true;
					}
					// B) Compare the sizes of the current pictogram with the maximum currently in the grid and enlarge if necessary
					maxPictSize.Width = Math.Max(maxPictSize.Width, pictogramSizes[j].Width);
					maxPictSize.Height = Math.Max(maxPictSize.Height, pictogramSizes[j].Height);
				}
			}
			// If there are no visible pictograms here we can exit this step
			if (pictCount == 0)
				return bbox;
			// Get the size of a pictogram in layout - add a 10% surrounding space
			maxPictSize.Width = (int)(maxPictSize.Width * 1.1f); maxPictSize.Height = (int)(maxPictSize.Height * 1.1f);
			// Compute the size footprint of the column and setup the positions
			int		nCols		    = (int)Math.Ceiling(Math.Sqrt(pictCount));
			int		nRows		    = (int)Math.Ceiling(1.0 * pictCount / nCols);
			switch (alignment)
			{
				case ContentAlignment.BottomCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.TopCenter:
					pos.X			-= (int)(0.5f * (nCols - 1) * maxPictSize.Width);
					break;
				case ContentAlignment.BottomRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.TopRight:
					pos.X			+= maxPictSize.Width / 2;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.TopLeft:
					pos.X			-= (int)((nCols - 0.5f) * maxPictSize.Width);
					break;
			}
			switch (alignment)
			{
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
				case ContentAlignment.BottomLeft:
					pos.Y			-= maxPictSize.Height / 2;
					break;
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.MiddleLeft:
					pos.Y			+= (int)(0.5f * (nRows - 1) * maxPictSize.Height);
					break;
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
				case ContentAlignment.TopLeft:
					pos.Y			+= (int)((nRows - 0.5f) * maxPictSize.Height);
					break;
			}
			// Now we have the pictogram block - get the bounding rectangle
			// Swap the y coordinates  - since the original layout coordinates were left bottom
			bbox						= bbox.CombineL(new RectF(pos.X - 0.5f * maxPictSize.Width, pos.Y + 0.5f * maxPictSize.Height, 
																	   pos.X + (nCols - 0.5f) * maxPictSize.Width, pos.Y - (nRows - 0.5f) * maxPictSize.Height));
			return bbox;
		}
		/// <summary>
		/// Binding here also writes the bound copy back, so later saves see the key.
		/// </summary>
		public void GetUsedResources(Dictionary<string, bool> usedResources)
		{
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				SymbolDescription sd		= _data.Pictograms[i];
					
				if(!sd.IsBound)
				{
					_owner.Project.BindSymbol(ref sd);
					// required due to the structures on the stack: the bound copy has to be written back into the array
					_data.Pictograms[i]	    = sd;
				}
				usedResources[sd.SymbolKey]	= true;
			}
		}

		// As we are using view-based renderers for the dot rendereder, i'm used to assume that the renderer
		// "UsesIndividualPens" property is required if we use the individual renderer's symbols since that usage
		// is not dependent on the user view while the usage according to the *status* is.
		public bool UsesIndividualPens { get { return _data.DrawObjects && _layer.Type != LayerType.MultiPoint; } }
		/// <summary>
		/// Brushes matter only for polygons drawn opaque, matching the branch in Draw.
		/// </summary>
		public bool UsesIndividualBrushes{ get { return _layer.Type == LayerType.Polygon && _data.DrawObjects && !_data.DrawTransparent; }}
        public bool UsesIndividualSymbols { get{ return _data.DrawObjects && _layer.Type == LayerType.MultiPoint; }}

		// legend editor support
		public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
		{
			// Use direct approach here
			bool invisible;
			return Map.LayoutToGeo(projection, transformation, labelPoint, out invisible);
		}

		public bool SupportsAttributeQuery { get { return false; } }

		public void UpdateReferences()
		{
			// nothing to do
		}

		/// <summary>
		/// Stagger and opaque fill raise the minimum format version. keepLow allows the stagger to
		/// be saved at the lower version.
		/// </summary>
		public virtual UInt16 GetMinimumVersion(bool keepLow)
		{
			UInt16		minVer	= 0x0100;
			if (_data.SizeStagger.Type != SizeStaggerType.None && !keepLow)
				minVer		= (UInt16)Math.Max(minVer, (UInt16)0x0e00);		// Backend 14 introduced the IR dependent stagger
			if (_data.DrawTransparent == false)
				minVer		= (UInt16)Math.Max(minVer, (UInt16)0x0e00);		// Backend 14 introduced the DrawTransparent property 
			return minVer;
		}

		/// <summary>
		/// XML form read by LoadData(XmlElement). Stagger attributes are written only for a stagger
		/// other than None, which matches the reader's defaults.
		/// </summary>
		public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;		// Pictogram Renderers have no associated blocks

			XmlElement	pRenderer = xmlDoc.CreateElement("pictogramRenderer");
			pRenderer.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
			pRenderer.SetAttribute("drawTransparent", XmlTools.Format(_data.DrawTransparent));
			pRenderer.SetAttribute("alignPictograms", XmlTools.Format(_data.AlignPictograms));
			pRenderer.SetAttribute("alignment", _data.PictogramAlignment.ToString());
			if (_data.SizeStagger.Type != SizeStaggerType.None)
			{
				pRenderer.SetAttribute("sizeStagger", _data.SizeStagger.Type.ToString());
				pRenderer.SetAttribute("minStaggerSize", XmlTools.Format(_data.SizeStagger.FirstSize));
				pRenderer.SetAttribute("maxStaggerSize", XmlTools.Format(_data.SizeStagger.LastSize));
			}
			for (int i = 0; i < _data.Pictograms.Length; i++)
			{
				XmlElement	picto = xmlDoc.CreateElement("pictogram");
				pRenderer.AppendChild(picto);
				picto.SetAttribute("columnId", XmlTools.Format(_data.ColumnIDs[i]));
				if(_data.PictogramCaptions[i] != null)
					picto.SetAttribute("description", _data.PictogramCaptions[i]);
				// Passed by ref, which may bind the symbol in place in the array.
				picto.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Pictograms[i], (Project)_owner.Project));
			}
			XmlElement	legend = xmlDoc.CreateElement("legend");
			pRenderer.AppendChild(legend);
			legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			legend.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			legend.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			if (_data.LegendTitle != null)
				legend.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				legend.SetAttribute("subtitle", _data.LegendSubtitle);
			return pRenderer;
		}

		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue)
		{
			FinishImport(source, keyRewriteTable);
		}

		public void TestRealloc(Dictionary<string, long> updates)
		{ 
				// nothing to do
		}

		public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{ 
			// nothing to do
		}

		#endregion
	}
}
