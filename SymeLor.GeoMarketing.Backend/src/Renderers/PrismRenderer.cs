/*
 * Draws polygon layers as stacked prisms. Each object's value in one column picks a category, and
 * each category has a height. An object's top is shifted by the running sum of heights up to and
 * including its category, and side walls are drawn for every category whose height is positive.
 * All settings live in one PrismRendererData instance, which is loaded from a binary stream or
 * XML, written back in the same layouts, replaced through SetParameter and restored from mementos.
 * The public Draw, DrawSelection, DrawIndices and hit-test entry points resolve the layer's data
 * blocks and hand off to per-tile or whole-layer object scans, split by whether the layer is
 * segmented. Label anchors, fit rectangles and redraw rectangles reuse the same cumulative
 * heights, and event handlers keep their registrations tied to the current column and pen
 * renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using Array=System.Array;
using Math=System.Math;
using MethodBase=System.Reflection.MethodBase;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public class PrismRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		/// <summary>
		/// Either the layer itself or, for a renderer built from a map layer, the layout that holds
		/// the map. Every transaction, read lock and write lock in this class is taken through this
		/// member.
		/// </summary>
		ProjectMember _owner;
		/// <summary>
		/// Null when the renderer is built through one of the Layer constructors. HandleEvents
		/// returns early on null, while InitPens, the drawing scans and the legend object count
		/// read it directly.
		/// </summary>
		MapLayer _mapLayer;
		Layer _layer;
		bool _disposed = false;
		int _projectID;
		/// <summary>
		/// The binary constructors keep the stream offset they are given, the XML constructors set
		/// it to 1 after loading, CreateCopy passes -1, and CreateXml sets it to 1 when saveBlocks
		/// is true. It is exposed unchanged through WriteBackInternalOffset.
		/// </summary>
		long _writeBackInternalOffset = 0;

		/// <summary>
		/// Set by InitPens and GetMaxDrawOffset to the first IndividualRenderer found among the map
		/// layer's renderers, or to null if there is none. GetPenIndex falls back to pen 0 while it
		/// is null.
		/// </summary>
		IndividualRenderer _penRenderer = null;
		/// <summary>
		/// Resolved from _data.ColumnID only in Draw and UpdateReferences. Every object scan
		/// returns at once while it is null, and GetAnchorPoint then returns the point without any
		/// prism lift.
		/// </summary>
		Column _column = null;

		/// <summary>
		/// The four arrays Categories, Brushes, CategoryCaptions and Heights are parallel by index.
		/// Every save, draw and legend loop indexes all of them with the same counter up to
		/// Categories.Length, which is why SetParameter pads or truncates the others to that
		/// length. Dispose sets this field to null.
		/// </summary>
		PrismRendererData _data;

		#region construction
		/// <summary>
		/// Reads the settings from br at its current position. No legend settings object is passed,
		/// so the fonts stored in the stream are read but not kept anywhere.
		/// </summary>
		public PrismRenderer(Layer owner, BinaryReader br, long offset)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			_projectID = ((Project)owner.Project).ID;
			_writeBackInternalOffset = offset;

			LoadData(br, null);
		}
		/// <summary>
		/// Same stream layout as the Layer constructor. When legendSettings is supplied, the three
		/// fonts stored in the renderer header are copied into it.
		/// </summary>
		public PrismRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
		{
			// For a map-layer renderer, the transaction owner is the layout of the map the layer
			// sits on, not the layer.
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_projectID = ((Project)_owner.Project).ID;
			_writeBackInternalOffset = offset;

			LoadData(br, legendSettings);
		}
		/// <summary>
		/// XML counterpart of the Layer constructor. The write-back offset is set only after
		/// LoadData has built _data.
		/// </summary>
		public PrismRenderer(Layer owner, XmlElement element)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			_projectID = ((Project)_owner.Project).ID;

			LoadData(element);

			// CreateXml assigns the same value when saveBlocks is true.
			_writeBackInternalOffset = 1L;
		}
		public PrismRenderer(MapLayer owner, XmlElement element)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_projectID = ((Project)_owner.Project).ID;

			LoadData(element);

			_writeBackInternalOffset = 1L;
		}
		/// <summary>
		/// Delegates to the map layer when there is one, otherwise to the layer, so a renderer
		/// built from a Layer reports that layer's path.
		/// </summary>
		public object[] ChangePath
		{
			get
			{
				if(_mapLayer != null)
					return _mapLayer.ChangePath;
				else
					return _layer.ChangePath;
			}
		}
		/// <summary>
		/// Returns true for every event type, without looking at the type.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}

		/// <summary>
		/// Builds a fresh PrismRendererData from the renderer element. It reads attributes
		/// "columnId" (default -1) and "boundType", then one "category" child per range, then an
		/// optional "legend" child. CreateXml writes the same names, so changes to either method
		/// must be mirrored in the other.
		/// </summary>
		void LoadData(XmlElement element)
		{
			_data = new PrismRendererData();
			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>
				(element, "boundType", BoundInclusionMode.FromAToZLessThanEnd);

			List<CategoryRange> catList = new List<CategoryRange>();
			List<string> descList = new List<string>();
			List<BrushDescription> brushList = new List<BrushDescription>();
			List<float> heightList = new List<float>();
			// Each category element, in document order, becomes the next category index. Every
			// iteration appends exactly one entry to each of the four lists, which keeps the
			// arrays built below equal in length.
			foreach (XmlElement childNode in element.SelectNodes("category"))
			{
				CategoryRange cr = new CategoryRange();
				// Every range gets the renderer-wide inclusion mode. No per-category mode is read
				// from the XML.
				cr.InclusionMode = _data.BoundInclusionMode;
				cr.LowerBound = XmlTools.ParseDecimalAttribute(childNode, "lower", 0);
				cr.UpperBound = XmlTools.ParseDecimalAttribute(childNode, "upper", 0);
				catList.Add(cr);
				descList.Add(XmlTools.GetStringAttribute(childNode, "description", ""));
				// A category with no brush child gets a default brush, so Brushes still stays as
				// long as Categories.
				XmlElement brushElement = (XmlElement)childNode.SelectSingleNode("brush");
				if(brushElement != null)
				{
					BrushDescription brushDesc = XmlTools.ParseBrushElement(brushElement);
					brushList.Add(brushDesc);
				}
				else
					brushList.Add(BrushDescription.CreateDefault());
				heightList.Add(XmlTools.ParseFloatAttribute(childNode, "height", 0));
			}
			_data.Categories = catList.ToArray();
			_data.Brushes = brushList.ToArray();
			_data.CategoryCaptions = descList.ToArray();
			_data.Heights = heightList.ToArray();

			// The legend element is optional. Without it, the legend fields keep whatever values a
			// new PrismRendererData has.
			XmlElement legendNode = (XmlElement)element.SelectSingleNode("legend");
			if(legendNode != null)
			{
				_data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendNode, "autoText", true);
				_data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legendNode, "objectCount", false);
				_data.LegendColumns = XmlTools.ParseIntAttribute(legendNode, "columns", 1);
				_data.LegendTitle = XmlTools.GetStringAttribute(legendNode, "title", "");
				_data.LegendSubtitle = XmlTools.GetStringAttribute(legendNode, "subtitle", "");
			}
		}
		/// <summary>
		/// The constructors do not register any events; this method does, and only when a layer is
		/// set. RegisterEvents reads _mapLayer and the column from _data, so it needs both to be in
		/// place first.
		/// </summary>
		public void InitDependencies()
		{
			if(_layer != null)
				RegisterEvents();
		}
		/// <summary>
		/// The read order is fixed. First comes the header structure, then the UTF-8 title and
		/// subtitle bytes, then one record per category: range structure, Int32 caption length,
		/// caption bytes, brush structure and a Single height. SaveTo writes the same order.
		/// </summary>
		void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			if(br != null)
			{
				// The header supplies the column ID, the category count, the bound mode, the
				// legend flags and fonts, and the byte lengths of the two strings that follow it.
				RGX_CategoryRenderer rd = RGX_CategoryRenderer.ReadFrom(br);
				_data = new PrismRendererData();

				_data.ColumnID = rd.ColumnID;
				_column = null;

				// CategoryRange is an unmanaged struct, because the Memento takes sizeof of it.
				// The array therefore already holds default elements, which the loop below fills
				// in place through Categories[i].
				_data.Categories = new CategoryRange[rd.CategoryCount];
				_data.CategoryCaptions = new string[rd.CategoryCount];
				_data.BoundInclusionMode = (BoundInclusionMode)rd.BoundInclusionMode;
				_data.Brushes = new BrushDescription[rd.CategoryCount];
				_data.Heights = new float[rd.CategoryCount];

				if(legendSettings != null)
				{
					legendSettings.Heading1Font = rd.LegendTitleFont.ToFontDescription();
					legendSettings.Heading2Font = rd.LegendSubtitleFont.ToFontDescription();
					// The item font serves both the third heading level and the normal text.
					legendSettings.Heading3Font = legendSettings.NormalFont = rd.LegendItemFont.ToFontDescription();
				}
				_data.LegendColumns = rd.LegendColumns;
				// Any nonzero byte reads as true. SaveTo only ever writes 0 or 1.
				_data.AdjustLegendAutomatically = !(rd.AdjustLegendAutomatically == 0);
				_data.ShowLegendObjectCounts = !(rd.ShowLegendObjectCounts == 0);
				// The two strings follow the header directly, and their byte counts come from the
				// header, not from a length prefix.
				_data.LegendTitle = System.Text.Encoding.UTF8.GetString(br.ReadBytes(rd.TitleLength));
				_data.LegendSubtitle = System.Text.Encoding.UTF8.GetString(br.ReadBytes(rd.SubtitleLength));

				for(int i = 0; i < rd.CategoryCount; i++)
				{
					// Each range record is followed by its caption, brush and height before the
					// next range begins, so the four arrays are filled in lockstep.
					RGX_CategoryRange cr = RGX_CategoryRange.ReadFrom(br);
					_data.Categories[i].LowerBound = cr.LowerBound;
					_data.Categories[i].UpperBound = cr.UpperBound;
					_data.Categories[i].InclusionMode = _data.BoundInclusionMode;

					int l = br.ReadInt32();
					_data.CategoryCaptions[i] = System.Text.Encoding.UTF8.GetString(br.ReadBytes(l));
					_data.Brushes[i] = RGX_BrushDescription.ReadFrom(br).ToBrushDescription();
					_data.Heights[i] = br.ReadSingle();
				}
			}
			else
			{
				// A null reader gives an empty settings object. CreateCopy relies on this and then
				// fills the copy through SetParameter.
				_data = new PrismRendererData();
			}
		}
		#endregion

		#region save
		/// <summary>
		/// Writes the ushort type code, the Int32 size from GetDataSize, and then the same sequence
		/// that the binary LoadData reads back. The size therefore has to match exactly the bytes
		/// written after it.
		/// </summary>
		public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			bw.Write((ushort)Type); // always write full type header
			// This value counts only the bytes that follow it. It excludes the 2-byte type code
			// and the 4 bytes of the size field itself.
			bw.Write(GetDataSize(exportHints));

			RGX_CategoryRenderer rd = new RGX_CategoryRenderer();
			rd.BoundInclusionMode = (byte)_data.BoundInclusionMode;
			rd.CategoryCount = _data.Categories.Length;
			rd.ColumnID = _data.ColumnID;
			rd.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
			rd.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);
			// The header field is one byte, so any column count above 255 is stored as 255.
			rd.LegendColumns = (byte)(_data.LegendColumns > 255 ? 255 : _data.LegendColumns);

			// Legend fonts are not part of _data, so the header always carries default font
			// descriptions, whatever the legend settings used when loading.
			rd.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rd.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rd.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());

			byte[] titleFontData = System.Text.Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitleFontData = System.Text.Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			// The lengths must be set before the header is written, because the reader takes them
			// from the header to know how many title and subtitle bytes follow.
			rd.TitleLength = titleFontData.Length;
			rd.SubtitleLength = subtitleFontData.Length;
			rd.WriteTo(bw);
			bw.Write(titleFontData);
			bw.Write(subtitleFontData);

			// Each category is written as one record: range, caption length, caption bytes, brush,
			// height. This matches the reading loop in LoadData.
			for(int i = 0; i < _data.Categories.Length; i++)
			{
				RGX_CategoryRange cr = new RGX_CategoryRange();
				cr.LowerBound = _data.Categories[i].LowerBound;
				cr.UpperBound = _data.Categories[i].UpperBound;
				cr.WriteTo(bw);

				byte[] captionData = System.Text.Encoding.UTF8.GetBytes(_data.CategoryCaptions[i]);
				bw.Write(captionData.Length);
				bw.Write(captionData);
				new RGX_BrushDescription(_data.Brushes[i]).WriteTo(bw);
				bw.Write(_data.Heights[i]);
			}
		}
		/// <summary>
		/// Adds the header size, the two string byte counts, a fixed block per category and each
		/// caption's length prefix and bytes. Example: with 2 categories, a 5-byte title, an empty
		/// subtitle and captions "A" and "BC", the result is header + 5 + 0 + 2×(range + brush + 4)
		/// + (4 + 1) + (4 + 2).
		/// </summary>
		public unsafe int GetDataSize(object exportHints)
		{
			int size = (int)sizeof(RGX_CategoryRenderer);
			size += System.Text.Encoding.UTF8.GetByteCount(_data.LegendTitle);
			size += System.Text.Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			// The fixed part of each category record is its range structure, its brush structure
			// and 4 bytes for the Single height.
			size +=
				+_data.Categories.Length*((int)sizeof(RGX_CategoryRange)+(int)sizeof(RGX_BrushDescription)+4);
			for(int i = 0; i < _data.Categories.Length; i++)
			{
				// 4 bytes for the Int32 length prefix that SaveTo writes before each caption.
				size += 4;
				size += System.Text.Encoding.UTF8.GetByteCount(_data.CategoryCaptions[i]);
			}

			return size;
		}
		#endregion

		#region drawing

		/// <summary>
		/// Initializes the brushes in the draw manager
		/// </summary>
		/// <param name="dm">The drawing device to initialize</param>
		/// <returns>Flag, whether any of the brushes produces outlines</returns>
		bool InitBrushes(DrawManager dm)
		{
			// setup the brushes for the map layer
			dm.InitBrushes(_data.Brushes.Length);
			// A brush counts as producing outlines when it is not solid or its foreground colour
			// is not fully transparent. A solid brush whose foreground alpha is 0 therefore does
			// not set the flag.
			bool hasOutlines = false;
			for(int i = 0; i < _data.Brushes.Length; i++)
			{
				BrushDescription bd = _data.Brushes[i];
				dm.SetupBrush(i, bd);
				if(bd.Type != BrushType.Solid || bd.Foreground.A != 0)
				{
					hasOutlines = true;
				}
			}
			return hasOutlines;
		}

		/// <summary>
		/// Initializes the pens in the draw manager
		/// </summary>
		/// <param name="dm">The drawing device to initialize</param>
		/// <returns>Pen count (1 or 2; 2 if uses border colors and pens together)</returns>
		int InitPens(DrawManager dm)
		{
			// The first IndividualRenderer in the map layer's renderer list decides the pen setup.
			// Later ones are ignored.
			foreach (ILayerRenderer il in _mapLayer.Renderers)
			{
				IBackendRenderer ibr = (IBackendRenderer) il;
				if (ibr is IndividualRenderer)
				{
					// For a mixed renderer (i.e. Category, or Value, or Symbol or Custom),
					// rendering the corners and sides separately is required, because
					// some corners and/or sides may be invisible.
					_penRenderer = (IndividualRenderer) ibr;
					// Its pen count drives the drawing passes: a count above 1 makes DrawPolygons
					// and DrawSegmentedPolygons run one outline-only pass per pen after the fill
					// pass.
					return _penRenderer.InitPens(dm);
				}
			}
			// With no individual renderer, a single default pen is set up, and GetPenIndex then
			// returns 0 for every object.
			_penRenderer = null;

			dm.InitPens(1);
			dm.SetupPen(0, PenDescription.CreateDefault());
			return 1;
		}

		/// <summary>
		/// Valid only after InitPens or GetMaxDrawOffset has run, because _penRenderer is chosen
		/// there.
		/// </summary>
		int GetPenIndex(int objectIndex)
		{
			if (_penRenderer != null)
				return _penRenderer.GetPenIndex(objectIndex);
			else
				return 0;
		}

		/// <summary>
		/// Converts a geographic height into a 2D offset along the tilt axis. It uses (−sin, cos)
		/// of the tilt angle scaled by the height in layout units, and converts to viewport pixels
		/// when a display context is given. Example: at tilt angle 0 the result is (0, d), where d
		/// is the height in layout or pixel units. The drawing callers negate both components
		/// before using them.
		/// </summary>
		SizeF CalcPixelOffset(float length, Transformation transf, LayoutDisplayContext ldc)
		{
			float sinTilt = -(float) Math.Sin(transf.TiltAxisAngle);
			float cosTilt = (float) Math.Cos(transf.TiltAxisAngle);
			float layoutDist = (float) Map.GeoToLayout(transf, length);

			// Without a display context the offset stays in layout units. RedrawOnEvent uses this
			// form.
			if (ldc == null)
				return new SizeF(sinTilt * layoutDist, cosTilt * layoutDist);
			else
			{
				// The rectangle's AbsWidth and AbsHeight give only magnitudes in pixels, so the
				// signs are taken again from the tilt terms. With a tilt angle of 0,
				// Math.Sign(−0f) is 0, and the horizontal component comes out as 0.
				RectF pixelRect = ldc.ToViewport(new RectF(0, layoutDist * cosTilt, layoutDist * sinTilt, 0));
				return new SizeF(
					Math.Sign(sinTilt) * pixelRect.AbsWidth,
					Math.Sign(cosTilt) * pixelRect.AbsHeight);
			}
		}

		/// <summary>
		/// Draws the tops of all objects in category stepIndex, shifted up by that category's
		/// cumulative offset. When halfPartIndex is negative the pen index is -1, so only the fill
		/// is drawn; outline passes are made separately by the caller, with outlineOnly, so they
		/// draw no fill.
		/// </summary>
		unsafe void DrawSegmentedPolygons(
			int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int halfPartIndex, int stepIndex, float xOffset, float yOffset, int[] sortedIndices, bool outlineOnly = false)
		{
			// Without a resolved column no object can be assigned to a category, so nothing is
			// drawn.
			if (_column == null) return;
			
			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			RGX_SegmentReference segRef = new RGX_SegmentReference();
			Layer baseLayer = _layer.BaseLayer;

			// objectCount counts only headers with a non-negative ObjectIndex. Headers with a
			// negative index are skipped by the inner while loop without advancing objectIdx.
			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				// The start of the next object is computed from the header before any filter runs,
				// so every skip path can jump straight to it, whatever part of this object has
				// already been read.
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}
				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox) || !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}

				// sortedIndices must be in ascending order for Array.BinarySearch. A null array
				// means no filtering.
				if (sortedIndices != null && Array.BinarySearch(sortedIndices, index) < 0)
				{
					geodataOffset = nextGeoObjectOffset;	// not visible because of discovered alike suppression
					continue;
				}

				// Objects with a null value have no category and are never drawn by this renderer.
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				// Only objects in the category of this pass are drawn. A negative result, meaning
				// no category matched, never equals stepIndex.
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex != stepIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int stepIdx = outlineOnly ? -1 : stepIndex;
				int penIdx = halfPartIndex < 0 ? -1 : GetPenIndex(index);

				// The buffer is cleared before the cancellation check, so a cancelled pass returns
				// without drawing a half-built object.
				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled)
					return;

				// The cursor now points at the first part header. Parts and segment references are
				// read in sequence from here.
				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);

					// A part outside the view is skipped by its ObjectSize, which jumps over its
					// header and all of its segment references in one step.
					if (!partHeader.BoundingBox.ToBoundingBox().Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					// Segment references point into the base layer's segment block. The block
					// header size is added to each stored offset, and the base layer's key is used
					// for the read.
					for (int segment = 0; segment < partHeader.ChildCount; segment++)
					{
						((Project) _owner.Project).ReadTo(geodataBlockAddress, geodataOffset, &segRef, sizeof(RGX_SegmentReference), _layer.Key);
						((Project) _owner.Project).AddGeoSegment(drawManager, 
						                                         segmentBlockOffset, 
						                                         segRef.Offset + sizeof(RGX_BlockHeader),
															     segRef.Length,
																 segRef.Forward != 0,
																 false,
																 baseLayer.Key,
																 dmBuffer);
						geodataOffset += sizeof(RGX_SegmentReference);
					}
					// Each part that was read is closed, so that several parts form one object
					// before it is translated and drawn.
					drawManager.EndPart(dmBuffer);
				}

				// The whole object is shifted by the negated cumulative offset of its category
				// before it is drawn with the chosen pen, part and brush indices.
				drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
				drawManager.DrawObject(penIdx, halfPartIndex, stepIdx, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}
		
		/// <summary>
		/// Takes the paths that the aggregation helper built from the collected segment descriptors
		/// and adds each path as one object. Each object is copied into the edge buffer with this
		/// category's offset and stepIndex. The caller then draws the edge buffer and clears it.
		/// </summary>
		unsafe void CopySegmentedPolygonEdges(
			AggregationHelper ah, long segmentBlockOffset, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int stepIndex, float xOffset, float yOffset)
		{
			// The segment offsets stored in the descriptors exclude the block header, so the
			// header size is added below when each segment is read.
			SGO_SegmentDescription[][] polys = ah.GetResult();
			Layer baseLayer = _layer.BaseLayer;

			foreach (SGO_SegmentDescription[] path in polys)
			{
				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled) return;
				foreach (SGO_SegmentDescription seg in path)
				{
					((Project)_layer.Project).AddGeoSegment(drawManager, 
					                                        segmentBlockOffset, 
					                                        seg.Offset + sizeof(RGX_BlockHeader),
															seg.Length,
															seg.Forward, 
															false,
															baseLayer.Key,
															dmBuffer);
				}
				drawManager.CopyObjectToEdgeBuffer(xOffset, yOffset, stepIndex, dmBuffer);
			}
		}

		/// <summary>
		/// Runs the same filters as the drawing scan, but draws nothing. For each qualifying object
		/// it collects the segment references of every visible part into ah, to be turned into edge
		/// paths by CopySegmentedPolygonEdges. It does not check for cancellation.
		/// </summary>
		unsafe void AddSegmentedPolygonEdges(
			int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox, 
			int stepIndex, AggregationHelper ah, int[] sortedIndices)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			RGX_SegmentReference segRef = new RGX_SegmentReference();
			Layer baseLayer = _layer.BaseLayer;
			
			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}
				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox) || !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}

				if (sortedIndices != null && Array.BinarySearch(sortedIndices, index) < 0)
				{
					geodataOffset = nextGeoObjectOffset;	// not visible because of discovered alike suppression
					continue;
				}

				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				// Only add those polys that belong to the next higher category (the one that doesn't have edges)
				// For everything else geodataOffset is just advanced past the current object
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				// Any object in this category or a higher one contributes. With categories 0 to 2
				// and stepIndex 1, objects in categories 1 and 2 are collected and objects in 0
				// are skipped. A negative category index is always skipped.
				if (catIndex < stepIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);

					if (!partHeader.BoundingBox.ToBoundingBox().Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					// One descriptor is made per segment reference, and the offset is kept as
					// stored, without the block header size.
					SGO_SegmentDescription[] seg_descs = new SGO_SegmentDescription[partHeader.ChildCount];
					for (int segment = 0; segment < partHeader.ChildCount; segment++)
					{
						((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &segRef, sizeof(RGX_SegmentReference), _layer.Key);
						seg_descs[segment].Offset = segRef.Offset;
						seg_descs[segment].Length = segRef.Length;
						seg_descs[segment].Forward = segRef.Forward != 0;
						geodataOffset += sizeof(RGX_SegmentReference);
					}
					ah.AddSegments(seg_descs);
				}
				
				geodataOffset = nextGeoObjectOffset;
			}
		}
		
		/// <summary>
		/// For each category in index order, this method draws the side walls (only when the
		/// category's height is positive), then the tops of that category's objects, then one
		/// outline-only pass per pen when there is more than one pen. Each category is therefore
		/// painted after all lower-indexed ones. Brushes and pens are set up once before the loop.
		/// </summary>
		unsafe void DrawSegmentedPolygons(
			long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int[] sortedIndices)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the brushes for the map layer
			InitBrushes(drawManager);
			// setup the pens
			int penCount = InitPens(drawManager);

			// The running sum of heights places each category's tops. Example: with heights {10,
			// 0, 5}, the tops of categories 0, 1 and 2 sit at 10, 10 and 15, and category 1 gets
			// no walls.
			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				if (drawManager.Cancelled)
					return;

				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				// Two offsets are needed. The cumulative one shifts the edges and tops of this
				// category, and the category's own height is passed to DrawObjectEdge.
				SizeF layerOffsetInPixels = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				SizeF offsetInPixels = CalcPixelOffset(catHeight, drawManager.Transformation, drawManager.LDC);

				// A category with zero or negative height draws no walls, and its tops sit at the
				// same level as the previous category's.
				if (catHeight > 0)
				{
					// The edge buffer is cleared before and after this block, so each category
					// starts with no edges left over from the previous one.
					drawManager.ClearEdgeBuffer(dmBuffer);

					{	// add the edges to the aggregation helper
						// A new helper per category, so the edges collected for one category never
						// mix with those of another.
						AggregationHelper ah = new AggregationHelper();
						if (_layer.UseTiles_Impl)
						{
							// The geoindex block holds an Int32 tile count right after its block
							// header, followed by an array of tile descriptions. Each tile's
							// objects start at its Offset plus the block header size inside the
							// geodata block.
							int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

							RGX_TileDescription td = new RGX_TileDescription();
							for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
							{
								if (drawManager.Cancelled) break;
								((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
								BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
								if (!tileBBox.Overlaps(bbox))
									continue;

								AddSegmentedPolygonEdges(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
								                         bbox, catIdx, ah, sortedIndices);
							}
						}
						else
						{
							AddSegmentedPolygonEdges(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
							                         bbox, catIdx, ah, sortedIndices);
						}
						// The collected edges are placed at the cumulative offset of this
						// category. DrawObjectEdge then receives the category's own height.
						CopySegmentedPolygonEdges(ah, segmentBlockOffset, drawManager, dmBuffer, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height);
					}

					drawManager.DrawObjectEdge(offsetInPixels.Width, offsetInPixels.Height, dmBuffer);
					drawManager.ClearEdgeBuffer(dmBuffer);
				}

				// draw objects that belong to this category
				if (_layer.UseTiles_Impl)
				{
					int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

					RGX_TileDescription td = new RGX_TileDescription();
					for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
					{
						if (drawManager.Cancelled) break;
						((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
						BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
						if (!tileBBox.Overlaps(bbox))
							continue;

						DrawSegmentedPolygons(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), segmentBlockOffset,
							bbox, drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0,
							catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices);
					}
				}
				else
				{
					DrawSegmentedPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
						segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0,
						catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices);
				}

				// draw half-objects (outlines) if applicable
				if (penCount > 1)
				{
					for (int partIdx = 0; partIdx < penCount; partIdx++)
					{
						if (drawManager.Cancelled) break;
						if (_layer.UseTiles_Impl)
						{
							int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

							RGX_TileDescription td = new RGX_TileDescription();
							for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
							{
								if (drawManager.Cancelled) break;
								((Project) _layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td,
								                                  sizeof (RGX_TileDescription), _layer.Key);
								BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
								if (!tileBBox.Overlaps(bbox))
									continue;

								DrawSegmentedPolygons(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), segmentBlockOffset, 
									bbox, drawManager, dmBuffer, safeGeoDistance, partIdx, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices, true);
							}
						}
						else
						{
							DrawSegmentedPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), segmentBlockOffset, 
								bbox, drawManager, dmBuffer, safeGeoDistance, partIdx, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks selected objects at the height of their category. Unlike the fill scan, it applies
		/// no visibility or sortedIndices filter. Objects and parts smaller than safeGeoDistance in
		/// both directions are replaced by their bounding box.
		/// </summary>
		unsafe void DrawSegmentedPolygonSelection(
			int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, UserLayerView ulv, SizeF[] offsets, bool toggle)
		{
			if (_column == null) return;
			
			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			RGX_SegmentReference segRef = new RGX_SegmentReference();
			Layer baseLayer = _layer.BaseLayer;

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				// With toggle set, only objects whose selection changed are marked; otherwise only
				// selected ones.
				if (toggle ? !ulv.SelectionChanged_Unsorted(index) : !ulv.IsSelected_Unsorted(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // only selected objects
				}
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				// An object with no category is skipped. This also keeps the offsets[catIndex]
				// lookup below in range.
				if (catIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					continue; 
				}
				int penIdx = GetPenIndex(index);
				
				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled)
					return;
				
				// A whole object smaller than safeGeoDistance in both width and height is marked
				// as its bounding box, and none of its parts are read.
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					drawManager.AddGeoBBox(gbox, dmBuffer);
					drawManager.TranslateObject(offsets[catIndex].Width, offsets[catIndex].Height, dmBuffer);
					// This path runs only for segmented layers, so the flag passed here is false.
					drawManager.MarkObject(penIdx, !_layer.Segmented, dmBuffer);
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof (RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!pbox.Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}
					// A small part adds its bounding box and is closed, and its segment references
					// are skipped through ObjectSize.
					if (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance)
					{
						drawManager.AddGeoBBox(pbox, dmBuffer);
						drawManager.EndPart(dmBuffer);
						geodataOffset += partHeader.ObjectSize;
						continue;
					}
					
					geodataOffset += sizeof(RGX_ObjectPartHeader);
					for (int segment = 0; segment < partHeader.ChildCount; segment++)
					{
						((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &segRef, sizeof(RGX_SegmentReference), _layer.Key);
						((Project)_layer.Project).AddGeoSegment(drawManager, 
						                                        segmentBlockOffset, 
						                                        segRef.Offset + sizeof(RGX_BlockHeader),
																segRef.Length,
																segRef.Forward != 0,
																false,
																baseLayer.Key,
																dmBuffer);
						geodataOffset += sizeof(RGX_SegmentReference);
					}
					drawManager.EndPart(dmBuffer);
				}

				drawManager.TranslateObject(offsets[catIndex].Width, offsets[catIndex].Height, dmBuffer);
				drawManager.MarkObject(penIdx, !_layer.Segmented, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Computes the negated cumulative offset of every category once, then scans the whole
		/// layer or each tile that overlaps bbox. Only pens are set up, because marking uses no
		/// brushes.
		/// </summary>
		unsafe void DrawSegmentedPolygonSelection(
			long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, UserLayerView ulv, bool toggle)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			// One offset per category, indexed by the category number that the object scan
			// computes.
			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				offsets[catIdx] = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				offsets[catIdx].Width = -offsets[catIdx].Width;
				offsets[catIdx].Height = -offsets[catIdx].Height;
			}

			if (!_layer.UseTiles_Impl)
			{
				DrawSegmentedPolygonSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
					segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, ulv, offsets, toggle);
				return;
			}
			int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

			RGX_TileDescription td = new RGX_TileDescription();
			for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
			{
				if (drawManager.Cancelled) return;
				((Project) _layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td,
				                                  sizeof (RGX_TileDescription), _layer.Key);
				BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
				if (!tileBBox.Overlaps(bbox))
					continue;

				DrawSegmentedPolygonSelection(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), segmentBlockOffset, 	
				                              bbox, drawManager, dmBuffer, safeGeoDistance, ulv, offsets, toggle);
			}
		}


		/// <summary>
		/// Draws each qualifying object of one category with an ID instead of colours. The ID is
		/// the object's position in mapping, which is appended here. Small objects and parts are
		/// replaced by their bounding box, as in the selection scan.
		/// </summary>
		unsafe void DrawSegmentedPolygonIndices(
			int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, List<int> mapping, int categoryIndex, float xOffset, float yOffset, bool visible)
		{
			if (_column == null) return;
			
			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			RGX_SegmentReference segRef = new RGX_SegmentReference();
			Layer baseLayer = _layer.BaseLayer;

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}
				
				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;

				if (!gbox.Overlaps(bbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				// With visible true, only visible objects are drawn. With visible false, only
				// objects that the map layer hides are drawn.
				if (visible ^ _mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex != categoryIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				int penIdx = GetPenIndex(index);

				int resultIndex;
				// Reading the count and adding the index happen under one lock on mapping, so two
				// callers sharing the list cannot receive the same position.
				ThreadSync.Enter(mapping);
				try
				{
					resultIndex = mapping.Count;
					mapping.Add(index);
				}
				finally
				{
					ThreadSync.Exit(mapping);
				}
				
				drawManager.ClearObject(dmBuffer);
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					drawManager.AddGeoBBox(gbox, dmBuffer);
					drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
					// The position in mapping, not the object index, is passed as the drawn ID.
					// mapping[resultIndex] gives the object index back.
					drawManager.DrawObjectID(penIdx, resultIndex, dmBuffer);
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof (RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!pbox.Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}
					if (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance)
					{
						drawManager.AddGeoBBox(pbox, dmBuffer);
						drawManager.EndPart(dmBuffer);
						geodataOffset += partHeader.ObjectSize;
						continue;
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					for (int segment = 0; segment < partHeader.ChildCount; segment++)
					{
						((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &segRef, sizeof(RGX_SegmentReference), _layer.Key);
						((Project)_layer.Project).AddGeoSegment(drawManager, 
						                                        segmentBlockOffset, 
						                                        segRef.Offset + sizeof(RGX_BlockHeader),
																segRef.Length,
																segRef.Forward != 0,
																false,
																baseLayer.Key,
																dmBuffer);
						geodataOffset += sizeof(RGX_SegmentReference);
					}
					drawManager.EndPart(dmBuffer);
				}

				drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
				drawManager.DrawObjectID(penIdx, resultIndex, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// The categories form the outer loop, so mapping is filled category by category, in index
		/// order. Unlike the fill dispatcher, it does not check for cancellation between tiles.
		/// </summary>
		unsafe void DrawSegmentedPolygonIndices(
			long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, List<int> mapping, bool visible)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				SizeF layerOffsetInPixels = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);

				if (!_layer.UseTiles_Impl)
				{
					DrawSegmentedPolygonIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
						segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, mapping, catIdx,
						-layerOffsetInPixels.Width, -layerOffsetInPixels.Height, visible);
					continue;
				}
				int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

				RGX_TileDescription td = new RGX_TileDescription();
				for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
				{
					((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
					BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
					if (!tileBBox.Overlaps(bbox))
						continue;

					DrawSegmentedPolygonIndices(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox,
						drawManager, dmBuffer, safeGeoDistance, mapping, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, visible);
				}
			}
		}
		
		/// <summary>
		/// Calls action for each object that lies fully inside bbox and whose geometry, shifted by
		/// its category's offset, lies inside the draw manager's region. Small objects are tested
		/// by their centre only. Larger ones are tested part by part and segment by segment, and
		/// action fires only if every test passes.
		/// </summary>
		unsafe void ForEachSegmentedPolygon(
			int objectCount, long geodataBlockAddress, long geodataOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, GraphicObjectAction action, SizeF[] offsets, bool testInvisibleObjects)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			RGX_SegmentReference segRef = new RGX_SegmentReference();
			Layer baseLayer = _layer.BaseLayer;

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				
				// This test uses containment, not overlap: an object that crosses the edge of bbox
				// is never reported.
				if (!bbox.Contains(gbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				// With testInvisibleObjects set, objects hidden by the map layer are tested as
				// well.
				if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					continue; 
				}
				// An object smaller than safeGeoDistance in both directions is decided by its
				// centre alone, at its category's offset.
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					if (drawManager.GeoPointInsideRegion(gbox.Center, offsets[catIndex]))
					{
						action(index);
					}
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				
				geodataOffset += sizeof(RGX_GeoObjectHeader);
				// Starts as true and is only ever ANDed with test results. Once one part or
				// segment fails, later parts are skipped through ObjectSize and later segments are
				// read but not tested.
				bool doAction = true;
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof (RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					// A small part is tested by its centre and then skipped over in one step.
					if (!doAction || (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance))
					{
						if (doAction)
						{
							doAction &= drawManager.GeoPointInsideRegion(pbox.Center, offsets[catIndex]);
						}
						geodataOffset += partHeader.ObjectSize;
						continue;
					}
					geodataOffset += sizeof(RGX_ObjectPartHeader);
					for (int segment = 0; segment < partHeader.ChildCount; segment++)
					{
						((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &segRef, sizeof(RGX_SegmentReference), _layer.Key);
						if (doAction)
						{
							doAction &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, 
							    segmentBlockOffset, 
							    segRef.Offset + sizeof(RGX_BlockHeader),
								segRef.Length,
								false,
								offsets[catIndex],
								baseLayer.Key,
								dmBuffer);
						}
						geodataOffset += sizeof(RGX_SegmentReference);
					}
				}
				if (doAction)
					action(index);
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Builds the per-category offsets, negated as in the selection dispatcher, then scans the
		/// whole layer or the tiles that overlap bbox. It calls InitPens, although the hit test
		/// itself uses no pen.
		/// </summary>
		unsafe void ForEachSegmentedPolygon(
			long geodataBlockOffset, long geoindexBlockOffset, long segmentBlockOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				offsets[catIdx] = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				offsets[catIdx].Width = -offsets[catIdx].Width;
				offsets[catIdx].Height = -offsets[catIdx].Height;
			}

			if (!_layer.UseTiles_Impl)
			{
				ForEachSegmentedPolygon(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
					segmentBlockOffset, bbox, drawManager, dmBuffer, safeGeoDistance, action, offsets, testInvisibleObjects);
				return;
			}
			int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

			RGX_TileDescription td = new RGX_TileDescription();
			for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
			{
				((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
				BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
				if (!tileBBox.Overlaps(bbox))
					continue;

				ForEachSegmentedPolygon(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), segmentBlockOffset, bbox,
					drawManager, dmBuffer, safeGeoDistance, action, offsets, testInvisibleObjects);
			}
		}

		#region non-segmented

		/// <summary>
		/// Non-segmented counterpart of the segmented fill scan. Each part stores its points inline
		/// in the geodata block instead of referring to a segment block, and the filters and
		/// pen/step handling are the same.
		/// </summary>
		unsafe void DrawPolygons(
			int objectCount, long geodataBlockAddress, long geodataOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int halfPartIndex, int stepIndex, float xOffset, float yOffset, int[] sortedIndices, bool outlineOnly = false)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}
				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox) || !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}

				if (sortedIndices != null && Array.BinarySearch(sortedIndices, index) < 0)
				{
					geodataOffset = nextGeoObjectOffset;	// not visible because of discovered alike suppression
					continue;
				}

				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex != stepIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int stepIdx = outlineOnly ? -1 : stepIndex;
				int penIdx = halfPartIndex < 0 ? -1 : GetPenIndex(index);

				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled)
					return;

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);

					if (!partHeader.BoundingBox.ToBoundingBox().Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					((Project) _layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, partHeader.ChildCount, true, false, _layer.Key, dmBuffer);
					geodataOffset += sizeof(Point) * partHeader.ChildCount;
					drawManager.EndPart(dmBuffer);
				}

				drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
				drawManager.DrawObject(penIdx, halfPartIndex, stepIdx, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Non-segmented counterpart of AddSegmentedPolygonEdges. Each qualifying object is copied
		/// directly into the edge buffer at this category's offset, with no aggregation helper.
		/// Small objects and parts are replaced by their bounding box.
		/// </summary>
		unsafe void AddPolygonEdges(
			int objectCount, long geodataBlockAddress, long geodataOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int halfPartIndex, int stepIndex, float xOffset, float yOffset, int[] sortedIndices)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}
				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox) || !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
			
				if (sortedIndices != null && Array.BinarySearch(sortedIndices, index) < 0)
				{
					geodataOffset = nextGeoObjectOffset;	// not visible because of discovered alike suppression
					continue;
				}

				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				// Only add those polys that belong to the next higher category (the one that doesn't have edges)
				// For everything else geodataOffset is just advanced past the current object
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				// Objects in this category or any higher one are copied. Objects in lower
				// categories, or with no category, are skipped.
				if (catIndex < stepIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int penIndex = halfPartIndex >= 0 ? GetPenIndex(index) : -1;

				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled) return;
				// A whole object below safeGeoDistance in both directions goes into the edge
				// buffer as its bounding box, and its parts are not read.
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					drawManager.AddGeoBBox(gbox, dmBuffer);
					drawManager.CopyObjectToEdgeBuffer(xOffset, yOffset, stepIndex, dmBuffer);
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);

					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!pbox.Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}
					if (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance)
					{
						drawManager.AddGeoBBox(pbox, dmBuffer);
						drawManager.EndPart(dmBuffer);
						geodataOffset += partHeader.ObjectSize;
						continue;
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, partHeader.ChildCount, true, false, _layer.Key, dmBuffer);
					geodataOffset += sizeof(Point) * partHeader.ChildCount;
					drawManager.EndPart(dmBuffer);
				}

				drawManager.CopyObjectToEdgeBuffer(xOffset, yOffset, stepIndex, dmBuffer);
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Same pass structure as the segmented dispatcher: walls when the height is positive, then
		/// tops, then outline passes. The difference is that edges are copied straight into the
		/// edge buffer by AddPolygonEdges.
		/// </summary>
		public unsafe void DrawPolygons(
			long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int[] sortedIndices)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the brushes for the map layer
			InitBrushes(drawManager);
			// setup the pens
			int penCount = InitPens(drawManager);

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				if (drawManager.Cancelled) return;

				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				SizeF layerOffsetInPixels = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				SizeF offsetInPixels = CalcPixelOffset(catHeight, drawManager.Transformation, drawManager.LDC);

				if (catHeight > 0)
				{
					drawManager.ClearEdgeBuffer(dmBuffer);

					if (_layer.UseTiles_Impl)
					{
						int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

						RGX_TileDescription td = new RGX_TileDescription();
						for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
						{
							if (drawManager.Cancelled) break;
							((Project) _layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td,
							                                  sizeof (RGX_TileDescription), _layer.Key);
							BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
							if (!tileBBox.Overlaps(bbox))
								continue;

							AddPolygonEdges(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader), bbox, 
								drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, 
								sortedIndices);
						}
					}
					else
					{
						AddPolygonEdges(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader), bbox, 
							drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, 
							sortedIndices);
					}
					
					// The collected edges are drawn using this category's own height, and the
					// buffer is cleared so the next category starts empty.
					drawManager.DrawObjectEdge(offsetInPixels.Width, offsetInPixels.Height, dmBuffer);
					drawManager.ClearEdgeBuffer(dmBuffer);
				}

				// draw objects that belong to this category
				if (_layer.UseTiles_Impl)
				{
					int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

					RGX_TileDescription td = new RGX_TileDescription();
					for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
					{
						if (drawManager.Cancelled) break;
						((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
						BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
						if (!tileBBox.Overlaps(bbox))
							continue;

						DrawPolygons(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
							bbox, drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices);
					}
				}
				else
				{
					DrawPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
						bbox, drawManager, dmBuffer, safeGeoDistance, penCount > 1 ? -1 : 0, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices);
				}

				// draw half-objects (outlines) if applicable
				if (penCount > 1)
				{
					for (int partIdx = 0; partIdx < penCount; partIdx++)
					{
						if (drawManager.Cancelled) break;
						if (_layer.UseTiles_Impl)
						{
							int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

							RGX_TileDescription td = new RGX_TileDescription();
							for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
							{
								if (drawManager.Cancelled) break;
								((Project) _layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td,
								                                  sizeof (RGX_TileDescription), _layer.Key);
								BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
								if (!tileBBox.Overlaps(bbox))
									continue;

								DrawPolygons(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
									bbox, drawManager, dmBuffer, safeGeoDistance, partIdx, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices, true);
							}
						}
						else
						{
							DrawPolygons(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
								bbox, drawManager, dmBuffer, safeGeoDistance, partIdx, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, sortedIndices, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Non-segmented selection marking, with the same filters and small-object handling as the
		/// segmented version, reading points inline.
		/// </summary>
		unsafe void DrawPolygonSelection(
			int objectCount, long geodataBlockAddress, long geodataOffset, BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, UserLayerView ulv, SizeF[] offsets, bool toggle)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (toggle ? !ulv.SelectionChanged_Unsorted(index) : !ulv.IsSelected_Unsorted(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // only selected objects
				}
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					continue; 
				}
				int penIdx = GetPenIndex(index);
				
				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled)
					return;
				
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					drawManager.AddGeoBBox(gbox, dmBuffer);
					drawManager.TranslateObject(offsets[catIndex].Width, offsets[catIndex].Height, dmBuffer);
					// This path runs only for non-segmented layers, so the flag passed here is
					// true.
					drawManager.MarkObject(penIdx, !_layer.Segmented, dmBuffer);
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				
				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof (RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!pbox.Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}
					if (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance)
					{
						drawManager.AddGeoBBox(pbox, dmBuffer);
						drawManager.EndPart(dmBuffer);
						geodataOffset += partHeader.ObjectSize;
						continue;
					}
					
					geodataOffset += sizeof(RGX_ObjectPartHeader);
					((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, partHeader.ChildCount, true, false, _layer.Key, dmBuffer);
					geodataOffset += sizeof(Point) * partHeader.ChildCount;
					drawManager.EndPart(dmBuffer);
				}

				drawManager.TranslateObject(offsets[catIndex].Width, offsets[catIndex].Height, dmBuffer);
				drawManager.MarkObject(penIdx, !_layer.Segmented, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Computes the negated cumulative offsets once and scans the whole layer or each
		/// overlapping tile. It stops between tiles when the draw manager is cancelled.
		/// </summary>
		public unsafe void DrawPolygonSelection(
			long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, UserLayerView ulv, bool toggle)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				offsets[catIdx] = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				offsets[catIdx].Width = -offsets[catIdx].Width;
				offsets[catIdx].Height = -offsets[catIdx].Height;
			}

			if (!_layer.UseTiles_Impl)
			{
				DrawPolygonSelection(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
					bbox, drawManager, dmBuffer, safeGeoDistance, ulv, offsets, toggle);
				return;
			}
			int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

			RGX_TileDescription td = new RGX_TileDescription();
			for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
			{
				if (drawManager.Cancelled) return;
				((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
				BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
				if (!tileBBox.Overlaps(bbox))
					continue;

				DrawPolygonSelection(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
					bbox, drawManager, dmBuffer, safeGeoDistance, ulv, offsets, toggle);
			}
		}


		/// <summary>
		/// Non-segmented ID drawing for one category, with the same mapping and visible rules as
		/// the segmented version.
		/// </summary>
		unsafe void DrawPolygonIndices(
			int objectCount, long geodataBlockAddress, long geodataOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, List<int> mapping, int categoryIndex, float xOffset, float yOffset, bool visible)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!gbox.Overlaps(bbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (visible ^ _mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				// A negative category index never equals categoryIndex, so objects without a
				// category are never assigned an ID.
				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex != categoryIndex)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				int penIdx = GetPenIndex(index);

				int resultIndex;
				ThreadSync.Enter(mapping);
				try
				{
					resultIndex = mapping.Count;
					mapping.Add(index);					
				}
				finally
				{
					ThreadSync.Exit(mapping);
				}

				drawManager.ClearObject(dmBuffer);
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					drawManager.AddGeoBBox(gbox, dmBuffer);
					drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
					drawManager.DrawObjectID(penIdx, resultIndex, dmBuffer);
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!pbox.Overlaps(bbox))
					{
						geodataOffset += partHeader.ObjectSize;
						continue; // not visible
					}
					if (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance)
					{
						drawManager.AddGeoBBox(pbox, dmBuffer);
						drawManager.EndPart(dmBuffer);
						geodataOffset += partHeader.ObjectSize;
						continue;
					}

					geodataOffset += sizeof(RGX_ObjectPartHeader);
					((Project)_layer.Project).AddGeoSegment(drawManager, geodataBlockAddress, geodataOffset, partHeader.ChildCount, true, false, _layer.Key, dmBuffer);
					geodataOffset += sizeof(Point) * partHeader.ChildCount;
					drawManager.EndPart(dmBuffer);
				}

				drawManager.TranslateObject(xOffset, yOffset, dmBuffer);
				drawManager.DrawObjectID(penIdx, resultIndex, dmBuffer);
				
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Categories form the outer loop, so IDs are handed out in category order and, within a
		/// category, in the order of the tiles.
		/// </summary>
		public unsafe void DrawPolygonIndices(
			long geodataBlockOffset, long geoindexBlockOffset, BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, List<int> mapping, bool visible)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				SizeF layerOffsetInPixels = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);

				if (!_layer.UseTiles_Impl)
				{
					DrawPolygonIndices(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
						bbox, drawManager, dmBuffer, safeGeoDistance, mapping, catIdx,
						-layerOffsetInPixels.Width, -layerOffsetInPixels.Height, visible);
					continue;
				}
				int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

				RGX_TileDescription td = new RGX_TileDescription();
				for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
				{
					((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
					BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
					if (!tileBBox.Overlaps(bbox))
						continue;

					DrawPolygonIndices(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
						bbox, drawManager, dmBuffer, safeGeoDistance, mapping, catIdx, -layerOffsetInPixels.Width, -layerOffsetInPixels.Height, visible);
				}
			}
		}

		/// <summary>
		/// Non-segmented counterpart of ForEachSegmentedPolygon. Whole parts are tested through
		/// GeoSegmentInsideRegion over their inline points instead of segment by segment.
		/// </summary>
		unsafe void ForEachPolygon(
			int objectCount, long geodataBlockAddress, long geodataOffset,
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, GraphicObjectAction action, SizeF[] offsets, bool testInvisibleObjects)
		{
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project) _layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof (RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				BoundingBox gbox = objectHeader.BoundingBox.ToBoundingBox();
				int index = objectHeader.ObjectIndex;
				if (!bbox.Contains(gbox))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}

				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					continue; 
				}
				if (gbox.Width < safeGeoDistance && gbox.Height < safeGeoDistance)
				{
					if (drawManager.GeoPointInsideRegion(gbox.Center, offsets[catIndex]))
					{
						action(index);
					}
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				geodataOffset += sizeof(RGX_GeoObjectHeader);
				bool doAction = true;
				for (int partIdx = 0; partIdx < objectHeader.ChildCount; partIdx++)
				{
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &partHeader, sizeof(RGX_ObjectPartHeader), _layer.Key);
					BoundingBox pbox = partHeader.BoundingBox.ToBoundingBox();
					if (!doAction || (pbox.Width < safeGeoDistance && pbox.Height < safeGeoDistance))
					{
						if (doAction)
						{
							doAction &= drawManager.GeoPointInsideRegion(pbox.Center, offsets[catIndex]);
						}
						geodataOffset += partHeader.ObjectSize;
						continue;
					}
					geodataOffset += sizeof(RGX_ObjectPartHeader);
					if (doAction)
					{
						// The part's points are tested as one run at the category's offset, and
						// the cursor then skips them whether or not the test ran.
						doAction &= ((Project)_layer.Project).GeoSegmentInsideRegion(drawManager, geodataBlockAddress, geodataOffset, partHeader.ChildCount, false, offsets[catIndex], _layer.Key, dmBuffer);
					}
					geodataOffset += sizeof(Point) * partHeader.ChildCount;
				}
				if (doAction)
					action(index);
				geodataOffset = nextGeoObjectOffset;
			}
		}

		// This is not thread-safe because its parallelization would consume too much memory
		unsafe void ForEachCentroid(
			int objectCount, long geodataBlockAddress, long geodataOffset,
			BoundingBox bbox, DrawManager drawManager,
			int safeGeoDistance, GraphicObjectAction action, SizeF[] offsets, bool testInvisibleObjects)
		{
			// Tests only the stored centroid of each object, at its category's offset, and reads
			// no part or point data. Without a resolved column it reports nothing.
			if (_column == null) return;

			RGX_GeoObjectHeader objectHeader = new RGX_GeoObjectHeader();

			for (int objectIdx = 0; objectIdx < objectCount; objectIdx++)
			{
				((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				long nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				while (objectHeader.ObjectIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					((Project)_layer.Project).ReadTo(geodataBlockAddress, geodataOffset, &objectHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
					nextGeoObjectOffset = geodataOffset + objectHeader.ObjectSize;
				}

				Point gpoint = objectHeader.Centroid;
				int index = objectHeader.ObjectIndex;
				// The centroid has to lie inside bbox; the object's extent is not checked.
				if (!bbox.Contains(gpoint))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}
				if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue; // not visible
				}

				if (_column.IsNullable_Impl && _column.IsNull_Impl(index))
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}

				int catIndex = Column.GetCategoryIndex(_column.GetValueAsDecimal(index), _data.Categories);
				if (catIndex < 0)
				{
					geodataOffset = nextGeoObjectOffset;
					continue;
				}
				if (drawManager.GeoPointInsideRegion(gpoint, offsets[catIndex]))
				{
					action(index);
				}
				geodataOffset = nextGeoObjectOffset;
			}
		}

		/// <summary>
		/// Public hit test over full geometry, built like the segmented dispatcher, but always
		/// reading inline points. ForEachObjectInsideRegion uses centroids instead.
		/// </summary>
		public unsafe void ForEachPolygon(
			long geodataBlockOffset, long geoindexBlockOffset, 
			BoundingBox bbox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
			drawManager.LayerType = LayerType.Poly;

			// setup the pens
			InitPens(drawManager);

			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				offsets[catIdx] = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				offsets[catIdx].Width = -offsets[catIdx].Width;
				offsets[catIdx].Height = -offsets[catIdx].Height;
			}

			if (!_layer.UseTiles_Impl)
			{
				ForEachPolygon(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
					bbox, drawManager, dmBuffer, safeGeoDistance, action, offsets, testInvisibleObjects);
				return;
			}
			int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

			RGX_TileDescription td = new RGX_TileDescription();
			for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
			{
				((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
				BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
				if (!tileBBox.Overlaps(bbox))
					continue;

				ForEachPolygon(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
					bbox, drawManager, dmBuffer, safeGeoDistance, action, offsets, testInvisibleObjects);
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Draws nothing unless the layer holds polygons. Clipping is switched off for all passes
		/// and on again afterwards.
		/// </summary>
		public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, int[] sortedIndices)
		{
			if (_layer.Type != LayerType.Poly) return;

			drawManager.SetClippingActive(false);

			// The column is looked up again on every draw, so a changed ColumnID takes effect
			// here. If the ID matches no column, the scans draw nothing.
			_column = (Column) _layer.GetColumnByID(_data.ColumnID);
			if (_layer.Segmented)
			{
				DrawSegmentedPolygons(
					_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset, 
					geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
			}
			else
			{
				DrawPolygons(
					_layer.GeodataBlockOffset,
					_layer.GeoIndexBlockOffset,
					geoBox, drawManager, dmBuffer,
					safeGeoDistance, sortedIndices);
			}

			drawManager.SetClippingActive(true);
		}

		/// <summary>
		/// Uses the layer's current user view for the selection state.
		/// </summary>
		public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, bool toggle)
		{
			DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}

		/// <summary>
		/// Chooses between the segmented and the inline-point selection path. Unlike Draw, it does
		/// not look up the column again and uses the one resolved by the last Draw or
		/// UpdateReferences.
		/// </summary>
		public void DrawSelection(
			UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, bool toggle)
		{
			if (_layer.Type != LayerType.Poly) return;

			drawManager.SetClippingActive(false);
			
			if (_layer.Segmented)
			{
				DrawSegmentedPolygonSelection(
					_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset, _layer.BaseLayer.SegmentBlockOffset,
					geoBox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
			}
			else
			{
				DrawPolygonSelection(
					_layer.GeodataBlockOffset, _layer.GeoIndexBlockOffset,
					geoBox, drawManager, dmBuffer, safeGeoDistance, ulv, toggle);
			}
			drawManager.SetClippingActive(true);
		}

		/// <summary>
		/// Draws the object IDs used to map pixels back to objects, appending each drawn object's
		/// index to mapping. It also relies on the column resolved by an earlier Draw or
		/// UpdateReferences.
		/// </summary>
		public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
			int safeGeoDistance, List<int> mapping, bool visible)
		{
			if (_layer.Type != LayerType.Poly) return;

			drawManager.SetClippingActive(false);

			if (_layer.Segmented)
			{
				DrawSegmentedPolygonIndices(
					_layer.GeodataBlockOffset,
					_layer.GeoIndexBlockOffset,
					_layer.BaseLayer.SegmentBlockOffset,
					geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
			}
			else
			{
				DrawPolygonIndices(
					_layer.GeodataBlockOffset,
					_layer.GeoIndexBlockOffset,
					geoBox, drawManager, dmBuffer,
					safeGeoDistance, mapping, visible);
			}

			drawManager.SetClippingActive(true);
		}

        /// <remarks>
        /// <b>ATTENTION!</b> The GraphicObjectAction is not guaranteed to be thread-safe.
        /// </remarks>
		public unsafe void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
		    int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
			// Tests only centroids at their category's offset, both for whole-layer and for tiled
			// storage. It does not set the layer type or set up pens before scanning.
			if (_layer.Type != LayerType.Poly) return;

			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float layerOffset = 0;
			for (int catIdx = 0; catIdx < _data.Categories.Length; catIdx++)
			{
				float catHeight = _data.Heights[catIdx];
				layerOffset += catHeight;
				offsets[catIdx] = CalcPixelOffset(layerOffset, drawManager.Transformation, drawManager.LDC);
				offsets[catIdx].Width = -offsets[catIdx].Width;
				offsets[catIdx].Height = -offsets[catIdx].Height;
			}

			long geodataBlockOffset = _layer.GeodataBlockOffset;
			long geoindexBlockOffset = _layer.GeoIndexBlockOffset;
			if (!_layer.UseTiles_Impl)
			{
				ForEachCentroid(_layer.LogicalObjectCount_Impl, geodataBlockOffset, sizeof(RGX_BlockHeader),
					geoBox, drawManager, safeGeoDistance, action, offsets, testInvisibleObjects);
				return;
			}
			int tileCount = ((Project)_layer.Project).ReadInt(geoindexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);

			RGX_TileDescription td = new RGX_TileDescription();
			for (int tileIndex = 0; tileIndex < tileCount; tileIndex++)
			{
				((Project)_layer.Project).ReadTo(geoindexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
				BoundingBox tileBBox = td.BoundingBox.ToBoundingBox();
				if (!tileBBox.Overlaps(geoBox))
					continue;

				ForEachCentroid(td.ObjectCount, geodataBlockOffset, td.Offset + sizeof(RGX_BlockHeader),
					geoBox, drawManager, safeGeoDistance, action, offsets, testInvisibleObjects);
			}
		}

		#region IBackendRenderer members

		/// <summary>
		/// Read and written by callers without locks or events.
		/// </summary>
		public long WriteBackInternalOffset
		{
			get { return _writeBackInternalOffset; }
			set { _writeBackInternalOffset = value; }
		}

		/// <summary>
		/// Reverting disposes the renderer, which deregisters its events and drops its settings.
		/// </summary>
		public void Revert()
		{
			Dispose();
		}

		public bool AllowLabel(int unsortedObjectIndex)
		{
			return true;
		}

		/// <summary>
		/// Projects the label point, then lifts it by the cumulative height up to and including the
		/// object's category along the tilt axis, and rounds to whole units. The alignment is
		/// always set to MiddleCenter.
		/// </summary>
		public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint,
			ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
		{
			alignment = ContentAlignment.MiddleCenter;
			PointF pf = tf.ApplyForward(proj.Project(labelPoint));

			// Because && binds tighter than ||, this returns the unlifted point when there is no
			// column, or when the column is nullable and the value is null.
			if (_column == null || _column.IsNullable_Impl && _column.IsNull_Impl(unsortedObjectIndex))
				return new Point((int)Math.Round(pf.X), (int)Math.Round(pf.Y));

			int catIdx = Column.GetCategoryIndex(_column.GetValueAsDecimal(unsortedObjectIndex), _data.Categories);
			float layerOffset = 0;
			// The loop includes the object's own category. Example: with heights {10, 5, 2} and
			// category 1, the lift is 15. A category index of -1 runs no iterations, so nothing is
			// lifted.
			for (int i = 0; i <= catIdx; i++)
			{
				layerOffset += _data.Heights[i];
			}

			if (layerOffset > 0)
			{
				float sinTilt = (float) Math.Sin(tf.TiltAxisAngle);
				float cosTilt = (float) Math.Cos(tf.TiltAxisAngle);
				float layoutDist = (float) Map.GeoToLayout(tf, layerOffset);
				pf.X += sinTilt * layoutDist;
				pf.Y += cosTilt * layoutDist;
			}
			return new Point((int)Math.Round(pf.X), (int)Math.Round(pf.Y));
		}

		/// <summary>
		/// Grows a rectangle over the projected coordinates of the chosen objects, then widens it
		/// by the largest prism and pen offset from GetMaxDrawOffset. Objects are chosen by
		/// selection or visibility and optionally by key.
		/// </summary>
		public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
		{
			// The rectangle is built as (left, top, right, bottom): Left and Bottom start at
			// +infinity and Right and Top at −infinity, so the first added point sets real bounds.
			RectF result = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
			
			int[] sortedKeyList;
			if(keyList == null)
				sortedKeyList = null;
			else
			{
				// The keys are sorted in a clone, so the caller's array keeps its order, and
				// BinarySearch below gets the ascending order it needs.
				sortedKeyList = (int[]) keyList.Clone();
				Array.Sort(sortedKeyList);
			}

			Map map = skinItem.Map as Map;
			IProjection proj = map.Projection;
			Transformation tf = map.Transformation;
			Point centralPoint = map.CentralPoint;

			int objectCount = _layer.PhysicalObjectCount_Impl;
			for(int i = 0; i < objectCount; i++)
			{
				// Deleted or grouped objects are always skipped. In selection mode only selected
				// objects count; otherwise only objects the map layer shows count.
				if(_layer.IsDeletedOrGrouped_Impl(i)
				   || onlySelected && !ulv.IsSelected_Unsorted(i)
				   || !onlySelected && !_mapLayer.IsObjectVisible_Impl(i))
					continue;

				if(sortedKeyList != null && Array.BinarySearch(sortedKeyList, _layer.UnsortedIndexToKey_Impl(i)) < 0)
					continue;

				BoundingBox geoBox = _layer.GetGeoObjectBox_Unsorted_Impl(i);
				RectF layoutBox = proj.Project(geoBox);
				RectF mapBox = tf.ApplyForward(layoutBox, true);
				// If the object's transformed box already lies inside the result, its coordinates
				// cannot grow it, so they are not read.
				if(result.ContainsL(mapBox))
					continue;

				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(i);
				Point[][] coords = obj.GetCoords();
				foreach(Point[] part in coords)
				{
					foreach(Point coord in part)
					{
						result = result.AddL(tf.ApplyForward(proj.Project(coord)));
					}
				}
			}
			// Left and Bottom are reduced by the right and top offsets, and Right and Top by the
			// left and bottom ones, using the sign convention of GetMaxDrawOffset.
			RECTANGLE offset = GetMaxDrawOffset(skinItem, tf, proj, centralPoint);
			result.Left -= offset.Right;
			result.Right -= offset.Left;
			result.Top -= offset.Bottom;
			result.Bottom -= offset.Top;

			return result;
		}

		/// <summary>
		/// Combines the pen offsets of the first individual renderer with the full prism height,
		/// the sum of all category heights, projected onto the tilt axis. Each component is added
		/// to one side, chosen by its sign. It also sets _penRenderer as a side effect.
		/// </summary>
		public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
		{
			_penRenderer = null;
			
			foreach (ILayerRenderer il in _mapLayer.Renderers)
			{
				IBackendRenderer ibr = (IBackendRenderer) il;
				if (ibr is IndividualRenderer)
				{
					// For a mixed renderer (i.e. Category, or Value, or Symbol or Custom),
					// rendering the corners and sides separately is required, because
					// some corners and/or sides may be invisible.
					_penRenderer = (IndividualRenderer) ibr;
					break;
				}
			}
			RECTANGLE result = new RECTANGLE(0, 0, 0, 0);
			if (_penRenderer != null)
				result = _penRenderer.GetMaxDrawOffset(skinItem, transf, proj, refPoint);
			
			float sinTilt = -(float)Math.Sin(transf.TiltAxisAngle);
			// Unlike CalcPixelOffset, both tilt terms are negated here.
			float cosTilt = -(float)Math.Cos(transf.TiltAxisAngle);

			float length = 0;
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				length += _data.Heights[i];
			}
			float layoutDist = (float)Map.GeoToLayout(transf, length);

			// Example: at tilt angle 0, sinTilt is −0, which is not below 0, so Right grows by 0.
			// cosTilt is −1, so Bottom grows by (int)(−d). The int cast truncates toward zero.
			if (sinTilt < 0) result.Left += (int) (sinTilt * layoutDist); else result.Right += (int) (sinTilt * layoutDist);
			if (cosTilt < 0) result.Bottom += (int)(cosTilt * layoutDist); else result.Top += (int)(cosTilt * layoutDist);

			return result;
		}

		#region IBackendRenderer recursive members

		/// <summary>
		/// Builds an empty renderer for the other map layer with offset -1, then copies the
		/// settings through SetParameter. That runs the normal transaction, memento, padding and
		/// event steps on the copy.
		/// </summary>
		public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			PrismRenderer copy = new PrismRenderer((MapLayer) forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		public IProjectMember Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// "DATA" returns a deep clone of the settings. "LEGEND_DEFAULT_TEXTS" fills default legend
		/// texts into the PrismRendererData passed in keys[0] and returns that same object. Any
		/// other key returns null. All of it runs under a read lock in a transaction of the owner.
		/// </summary>
		public object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			object ret;
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				
				switch(paramKey)
				{
					case "DATA":
						ret = _data.DeepClone();
						break;
					case "LEGEND_DEFAULT_TEXTS":
					{
						// The layer is read-locked as well, because its columns are read to build
						// the texts.
						_layer.ReadLock(ta);
						ret = null;
						
						PrismRendererData data = (PrismRendererData) keys[0];
						// A missing caption array, or one whose length differs from Categories, is
						// replaced by a new array of that length, so UpdateLegendAutoText gets one
						// slot per category.
						if(data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
							data.CategoryCaptions = new string[data.Categories.Length];
						Column col = (Column) _layer.GetColumnByID(data.ColumnID);
						MapLegendElement.UpdateLegendAutoText(data.Categories, data.CategoryCaptions, col, _layer,
							out data.LegendTitle, out data.LegendSubtitle);
						ret = data;
						break;
					}
					default:
						ret = null;
						break;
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
			return ret;
		}

		/// <summary>
		/// Registers the redraw handlers for the layer's geometry and objects, the map layer's
		/// visibility, the column's data and the pens, plus the data-change, renderer-change and
		/// name-change handlers. The column is looked up from the current ColumnID, so
		/// HandleDataChanged moves those two registrations when the ID changes.
		/// </summary>
		void RegisterEvents()
		{
			// Basic events that effect all renderers
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged); // map area, position of objects on layout changed
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged); // objects regrouped, deleted...
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged); // changes in filter statements
			EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
			// SetParameter fires this event on the renderer itself before and after replacing
			// _data, which lets HandleDataChanged move the column registrations across the change.
			EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(HandleDataChanged, _layer, EventHub.EventType.ColumnsChanged);
			EventHub.Register(HandleEvents, (IEventSource)_mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			EventHub.Register(HandleRenderersChanged, _mapLayer, EventHub.EventType.RenderersChanged);
			EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
			EventHub.Register(HandlePotentialLegendUpdate, (Column)_layer.GetColumnByID(_data.ColumnID), EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// Removes every registration that has this renderer as its listener, including those
		/// re-added by the change handlers.
		/// </summary>
		void DeregisterEvents()
		{
			EventHub.DeregisterAllForListener(this);
		}

		void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// This handler is required to register and deregister the pen change events in a control-flow tight way,
			// so that any potential setting of the pen is only handled once when the change is officially applied.
			// It is part of truncating the events after an undo. Deregistering the events avoids refreshing the
			// renderer from its own setting.
			if (!postEvent)
				EventHub.Deregister(HandleEvents, (IEventSource)_mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			else
				EventHub.Register(HandleEvents, (IEventSource)_mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
		}

		/// <summary>
		/// Around a settings or column change, the column-bound handlers are deregistered before
		/// the change, on the pre-event, while ColumnID still names the old column. They are
		/// registered again after it, on the post-event, for the column ID then current. A redraw
		/// follows on both events.
		/// </summary>
		void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// A column change that does not list this renderer's column ID in args, or carries no
			// args, is ignored.
			if (type == EventHub.EventType.ColumnsChanged && (args == null || Array.IndexOf(args, _data.ColumnID) < 0))
				return;

			if (!postEvent)
			{
				EventHub.Deregister(HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Deregister(HandlePotentialLegendUpdate, (Column)_layer.GetColumnByID(_data.ColumnID), EventHub.EventType.NameChanged);
			}
			else
			{
				EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(HandlePotentialLegendUpdate, (Column)_layer.GetColumnByID(_data.ColumnID), EventHub.EventType.NameChanged);
			}

			// Null args always lead to a redraw of the whole layer extent in RedrawOnEvent.
			HandleEvents(ta, sender, type, postEvent, null);
		}

		/// <summary>
		/// Does nothing unless the map layer exists, is not deleted, is visible at the current map
		/// scale and has this renderer active. Pen changes are passed on to the individual
		/// renderer; every other event triggers this renderer's own redraw.
		/// </summary>
		void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) ||
				_mapLayer.ActiveRenderer != this) return;

			if (sender is IndividualRenderer)
			{
				// UsesIndividualPens always returns true, so this early return is never taken.
				if (!UsesIndividualPens) return;
				((IndividualRenderer) _mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
				return;
			}

			RedrawOnEvent(args);
		}

		/// <summary>
		/// Queues redraw rectangles that include the raised tops. A small object range gets one
		/// rectangle per object, shifted copy included. Anything else gets the whole layer box plus
		/// the top level shift, or an unbounded rectangle when the layer's default projection
		/// differs from the map's.
		/// </summary>
		public void RedrawOnEvent(object[] args)
		{
			IProjection proj = _mapLayer.Map.Projection;
			Transformation tf = _mapLayer.Map.Transformation;
			Point centralPoint = _mapLayer.Map.CentralPoint;

			SizeF[] offsets = new SizeF[_data.Categories.Length];

			float height = 0;
			for (int catIdx = 0; catIdx < offsets.Length; catIdx++)
			{
				height += _data.Heights[catIdx];
				// Layout-unit offsets without negation, used to widen the boxes below toward the
				// raised tops.
				offsets[catIdx] = CalcPixelOffset(height, tf, null);
			}

			// do not update the whole map for few objects
			bool partialUpdate = args != null && args.Length > 0 && args[0] is EventHub.ObjectRange
				&& ((EventHub.ObjectRange) args[0]).MaxSpan <= 25;

			if (!partialUpdate)
			{
				if (_layer.DefaultProjection.Equals(proj))
				{
					RectF layerBox = tf.ApplyForward(_layer.ProjectedBoundingBox, true);
					// The last offset is the sum of all category heights, that is, the top level.
					// With no categories no shift is added.
					SizeF maxOffset = offsets.Length > 0 ? offsets[offsets.Length - 1] : SizeF.Empty;
					RectF paddedLayerbox = new RectF(
						layerBox.Left + maxOffset.Width,
						layerBox.Top + maxOffset.Height,
						layerBox.Right + maxOffset.Width,
						layerBox.Bottom + maxOffset.Height);
					// The union of the layer box and its copy shifted to the top level covers the
					// ground outlines, the walls and the highest tops.
					layerBox = layerBox.CombineL(paddedLayerbox);
					float penSize = 0;

					{
						// get current pen size
						penSize = ((IndividualRenderer) _mapLayer.GetIndividualRenderer()).GetMaxPenSize(tf, _mapLayer,
							_mapLayer.Map.Scale);
					}
					// Extended by half the largest pen width, so outlines drawn on the box edge
					// stay inside the redraw area.
					layerBox = layerBox.ExtendL(penSize/2);
					_mapLayer.AddRedrawRectangle(layerBox, false);
				}
				else
				{
					// When the projections differ, the projected layer box is not used, and an
					// unbounded rectangle is queued instead.
					_mapLayer.AddRedrawRectangle(
						new RectF(Single.NegativeInfinity, Single.PositiveInfinity, Single.PositiveInfinity,
						          Single.NegativeInfinity), false);
				}

				return;
			}

			IndividualRenderer ir = _mapLayer.GetIndividualRenderer() as IndividualRenderer;
			Column col = _layer.GetColumnByID(_data.ColumnID) as Column;

			EventHub.ObjectRange list = (EventHub.ObjectRange) args[0];
			// Each object gets its own box, widened by its category's shift and by half of its own
			// pen width. Objects with no category, or when no column is found, are not shifted.
			foreach (int i in list.UnsortedIndices(_layer))
			{
				BoundingBox logicBox = _layer.GetGeoObjectBox_Unsorted_Impl(i);
				RectF projectedBox = tf.ApplyForward(proj.Project(logicBox), true);
				if (col != null)
				{
					int catIdx = Column.GetCategoryIndex(col.GetValueAsDecimal(i), _data.Categories);
					if (catIdx >= 0)
					{
						RectF paddedBox = new RectF(
							projectedBox.Left + offsets[catIdx].Width,
							projectedBox.Top + offsets[catIdx].Height,
							projectedBox.Right + offsets[catIdx].Width,
							projectedBox.Bottom + offsets[catIdx].Height);
						projectedBox = projectedBox.CombineL(paddedBox);
					}
				}

				projectedBox = projectedBox.ExtendL(ir.GetPenSize_UnsortedIndex(i, _mapLayer, tf, proj, centralPoint)/2);
				_mapLayer.AddRedrawRectangle(projectedBox, false);
			}
		}

		public void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// Replaces the settings inside a write-locked transaction. A memento is saved first so the
		/// change can be undone. The array lengths are then made to match the category count, and
		/// the legend texts are refreshed when auto text is on.
		/// </summary>
		public void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);

				// The pre-event is fired before the key is checked, so even an unknown key
				// produces a matching pre-event and post-event pair.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);

				switch(paramKey)
				{
					case "DATA":
						ta.SaveObjectMemento(this);
						// A deep clone is stored, so later changes by the caller to the object
						// passed in do not reach the renderer.
						_data = ((PrismRendererData) parameters[0]).DeepClone();

						// Example: with 3 categories and 1 brush, brush 0 is kept and brushes 1
						// and 2 become defaults. With more brushes than categories, the extra ones
						// are dropped.
						if(_data.Brushes.Length != _data.Categories.Length)
						{
							BrushDescription[] brushes = new BrushDescription[_data.Categories.Length];
							Array.Copy(_data.Brushes, brushes, Math.Min(_data.Brushes.Length, brushes.Length));
							for(int i = _data.Brushes.Length; i < brushes.Length; i++)
							{
								brushes[i] = BrushDescription.CreateDefault();
							}
							_data.Brushes = brushes;
						}

						// Missing heights default to 0 through the new float array, so added
						// categories start without walls and at the previous category's level.
						if(_data.Heights.Length != _data.Categories.Length)
						{
							float[] heights = new float[_data.Categories.Length];
							Array.Copy(_data.Heights, heights, Math.Min(_data.Heights.Length, heights.Length));
							_data.Heights = heights;
						}

						// Added captions are set to empty strings, never left null, so later
						// string operations on them work.
						if(_data.CategoryCaptions.Length != _data.Categories.Length)
						{
							string[] captions = new string[_data.Categories.Length];
							Array.Copy(_data.CategoryCaptions, captions, Math.Min(_data.CategoryCaptions.Length, captions.Length));
							for(int i = _data.CategoryCaptions.Length; i < captions.Length; i++)
							{
								captions[i] = "";
							}
							_data.CategoryCaptions = captions;
						}

						// Auto text runs after the padding, so UpdateLegendAutoText receives one
						// caption slot per category.
						if (_data.AdjustLegendAutomatically)
						{
							MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions,
								(Column) _layer.GetColumnByID(_data.ColumnID), _layer,
								out _data.LegendTitle, out _data.LegendSubtitle);
						}

						// Captions are kept to one line: any newline becomes a space.
						for(int i = 0; i < _data.CategoryCaptions.Length; i++)
						{
							if(_data.CategoryCaptions[i].IndexOf('\n') >= 0)
								_data.CategoryCaptions[i] = _data.CategoryCaptions[i].Replace('\n', ' ');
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

		/// <summary>
		/// Fixed type code that SaveTo writes in front of the data.
		/// </summary>
		public ushort Type
		{
			get { return 10; }
		}

		public IMapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		public ILayer ReferencedLayer
		{
			get { return null; }
		}

		/// <summary>
		/// The memento holds a deep clone, so later edits of _data leave it unchanged.
		/// </summary>
		public IMemento CreateMemento()
		{
			return new Memento() {Data = _data.DeepClone()};
		}

		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		/// <summary>
		/// Takes over the memento's data instance as it is, without cloning it and without firing
		/// any events.
		/// </summary>
		public void RestoreState(IMemento memento)
		{
			_data = ((Memento)memento).Data;
		}

		public long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}

		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
		}

		public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints,
		                            List<IProjectMember> exportedMembers)
		{
			exportHints = null;
		}

		public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder,
		                            object exportHints)
		{
		}

		public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
		}

		/// <summary>
		/// Deregisters all events, drops the pen renderer and the settings, and marks the renderer
		/// disposed. After this, every guarded accessor throws ObjectDisposedException. It is
		/// reached through Revert, Destroy, the finalizer or a direct call.
		/// </summary>
		public void Dispose()
		{
			DeregisterEvents();
			_penRenderer = null;
			_data = null;
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		~PrismRenderer()
		{
			if(!_disposed) Dispose(); // This is only necessary to clean up when it's been skipped... (i.e. there's a bug in other code)
		}

		#endregion
		#endregion

		#region IMapLegendElement members

		/// <summary>
		/// Only the post-event recomputes the texts, so each name change updates the legend once.
		/// </summary>
		void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if(postEvent)
				LegendUpdate();
		}

		/// <summary>
		/// Recomputes the legend texts only when auto text is on, framed by LegendSettingsChanged
		/// events in the backend's current transaction, with no memento saved. It returns whether
		/// anything was recomputed.
		/// </summary>
		public bool LegendUpdate()
		{
			if(_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				Column col = (Column) _layer.GetColumnByID(_data.ColumnID);
				MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions, col, _layer, out _data.LegendTitle, out _data.LegendSubtitle);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Like the other legend properties below, the getter reads under a read lock, and the
		/// setter works under a write lock, saves a memento and fires LegendSettingsChanged before
		/// and after the change.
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

					// An unchanged value returns without events or memento. The finally block
					// still commits the transaction started above.
					if (value == _data.AdjustLegendAutomatically)
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = value;
					// Switching auto text on rebuilds the title, subtitle and captions at once.
					// Switching it off leaves the current texts as they are.
					if (value)
					{
						MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions, (Column)_layer.GetColumnByID(_data.ColumnID), _layer, out _data.LegendTitle, out _data.LegendSubtitle);
					}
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
		/// Controls whether GetLegendBlock counts the objects in each category and appends the
		/// count to the caption.
		/// </summary>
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

					if (value == _data.ShowLegendObjectCounts)
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.ShowLegendObjectCounts = value;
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

					// Null is stored as an empty string, so GetLegendBlock and the Equals check
					// here never see a null title set through this property.
					if (value == null) value = "";
					if (value.Equals(_data.LegendTitle))
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					// A title set by hand turns auto text off, so later name or column changes do
					// not overwrite it.
					_data.AdjustLegendAutomatically = false;
					_data.LegendTitle = value;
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

					// Same rules as LegendTitle: null becomes empty, an unchanged value does
					// nothing, and any other value turns auto text off.
					if (value == null) value = "";
					if (value.Equals(_data.LegendSubtitle))
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = false;
					_data.LegendSubtitle = value;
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

					// Values below 1 are stored as 1. SaveTo later stores at most 255.
					if (value < 1) value = 1;
					if (value == _data.LegendColumns)
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.LegendColumns = value;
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
		/// Returns an edit callback for one legend text. field -2 is the title, -1 the subtitle,
		/// and 0 upward a category caption, whose part index selects a '#'-separated piece. It
		/// returns null for field values below -2 or at or above the caption count, and for part
		/// indices outside the caption's current pieces.
		/// </summary>
		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field, int part)
		{
			if (field >= _data.CategoryCaptions.Length)
				return null;

			if (field < -2)
				return null;

			if (field == -2)
			{
				// update title
				return
					delegate(string newText)
					{
						// Each callback checks for disposal when it runs, since it can be called
						// long after it was created.
						if (_disposed)
							throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
						
						Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
						try
						{
							_owner.WriteLock(ta);
							
							EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
							ta.SaveObjectMemento(this);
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
			}

			if (field == -1)
			{
				// update subtitle
				return
					delegate(string newText)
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
			}

			// The part range is checked against the caption as stored, without any object count
			// that GetLegendBlock may have appended. Table cells showing such a count therefore
			// get a null callback.
			string[] parts = _data.CategoryCaptions[field].Split(new char[]{'#'});
			if (part < 0 || part >= parts.Length)
				return null;

			// update category caption part
			return
				delegate(string newText)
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
						// The caption is split again when the callback runs, and only the chosen
						// piece is replaced. Example: "0 - 10#low" with part 1 and new text "few"
						// becomes "0 - 10#few".
						string[] parts2 = _data.CategoryCaptions[field].Split(new char[]{'#'});
						parts2[part] = newText;
						_data.CategoryCaptions[field] = String.Join("#", parts2);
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
		/// Builds the legend as a group: an optional title and subtitle, then a table with one row
		/// per category. Each row has a brush cell followed by one text cell per '#'-separated
		/// caption piece. The table has as many columns as the longest row needs.
		/// </summary>
		public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock mainBlock = new GroupLegendBlock();

			// Empty titles and subtitles add no block at all.
			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(String.Empty))
				mainBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Big, StringAlignment.Near, CreateLegendTextCallback(-2, 0)));
			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(String.Empty))
				mainBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Middle, StringAlignment.Near, CreateLegendTextCallback(-1, 0)));

			List<string[]> captionLines = new List<string[]>();
			int maxCaptionParts = 0;
			int[] objCount = null;
			if (_data.ShowLegendObjectCounts)
			{
				Column col = (Column) _layer.GetColumnByID(_data.ColumnID);
				if(col != null)
				{
					// Counts are gathered per category only when the column exists. Otherwise the
					// captions are shown without counts.
					objCount = new int[_data.Categories.Length];
					col.CountPartition(_data.Categories, objCount, _mapLayer);
				}
			}
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				string text = _data.CategoryCaptions[i];
				if (objCount != null)
				{
					// The count becomes an extra '#'-separated piece. Example: "A#x" with 3
					// objects becomes "A#x # (3)", which splits into three pieces.
					text += " # (" + objCount[i] + ")";
				}
				string[] parts = text.Split('#');
				maxCaptionParts = Math.Max(parts.Length, maxCaptionParts);
				captionLines.Add(parts);
			}

			// One column per caption piece plus one for the brush. Rows with fewer pieces leave
			// their trailing cells unset.
			TableLegendBlock innerBlock = new TableLegendBlock(_data.Categories.Length, maxCaptionParts + 1, _data.LegendColumns);
			mainBlock.AddChild(innerBlock);
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				innerBlock.SetChild(i, 0, new BrushLegendBlock(_data.Brushes[i]));
				for (int j = 0; j < captionLines[i].Length; j++)
				{
					innerBlock.SetChild(i, j + 1,
						new TextLegendBlock(captionLines[i][j], LegendTextStyle.Normal, StringAlignment.Far, CreateLegendTextCallback(i, j)));
				}
			}
			
			return mainBlock;
		}

		/// <summary>
		/// This renderer does not provide layout rectangles, and GetLayoutRectangle throws
		/// NotSupportedException.
		/// </summary>
		public bool SupportsRectangle
		{
			get { return false; }
		}

		public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IBackendRenderer members

		public void GetUsedResources(Dictionary<string, bool> usedResources)
		{
		}

		/// <summary>
		/// Pens come from the map layer's individual renderer, while brushes and symbols come from
		/// this renderer's own settings.
		/// </summary>
		public bool UsesIndividualPens { get { return true; } }
		public bool UsesIndividualBrushes { get { return false; } }
		public bool UsesIndividualSymbols { get { return false; } }

		/// <summary>
		/// Inverse of GetAnchorPoint: removes the prism lift from a screen label point before
		/// applying the reverse transformation and unprojecting it. With no column the point is
		/// not lowered.
		/// </summary>
		public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
		{
			// The lift is removed before the reverse transformation, because GetAnchorPoint added
			// it after the forward one.
			PointF pf = new PointF(labelPoint.X, labelPoint.Y);

			if (_column != null && (!_column.IsNullable_Impl || !_column.IsNull_Impl(unsortedIndex)))
			{
				int catIdx = Column.GetCategoryIndex(_column.GetValueAsDecimal(unsortedIndex), _data.Categories);
				float layerOffset = 0;
				// The same cumulative sum as in GetAnchorPoint, including the object's own
				// category. A category index of -1 removes nothing.
				for (int i = 0; i <= catIdx; i++)
				{
					layerOffset += _data.Heights[i];
				}
				if (layerOffset > 0)
				{
					float sinTilt = (float) Math.Sin(transformation.TiltAxisAngle);
					float cosTilt = (float) Math.Cos(transformation.TiltAxisAngle);
					float layoutDist = (float) Map.GeoToLayout(transformation, layerOffset);
					pf.X -= sinTilt * layoutDist;
					pf.Y -= cosTilt * layoutDist;
				}
			}
			pf = transformation.ApplyBackward(pf);
			return projection.Unproject(pf);
		}

		public void AddRedrawIndex(Column column, int objIndex, bool onlyActiveUser)
		{
		}

		public bool SupportsAttributeQuery { get { return true; } }

		/// <summary>
		/// Resolves the column from the current ColumnID, as Draw does, so that labels, selection
		/// and ID drawing see the current column before the next Draw.
		/// </summary>
		public void UpdateReferences()
		{
			_column = (Column) _layer.GetColumnByID(_data.ColumnID);
		}
		#endregion

		#region ILayerRenderer members

		public virtual ushort GetMinimumVersion(bool keepLow)
		{
			return 256;
		}

		/// <summary>
		/// Writes the element that the XML LoadData reads, using the same attribute and child
		/// names. With saveBlocks set it also sets the write-back offset to 1.
		/// </summary>
		public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if(saveBlocks)
				_writeBackInternalOffset = 1;

			XmlElement rendererNode = xmlDoc.CreateElement("prismRenderer");
			rendererNode.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
			rendererNode.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				XmlElement childNode = xmlDoc.CreateElement("category");
				rendererNode.AppendChild(childNode);
				childNode.SetAttribute("lower", XmlTools.Format(_data.Categories[i].LowerBound));
				childNode.SetAttribute("upper", XmlTools.Format(_data.Categories[i].UpperBound));
				// A null caption writes no description attribute. Loading such an element again
				// gives an empty caption.
				if(_data.CategoryCaptions[i] != null)
				{
					childNode.SetAttribute("description", _data.CategoryCaptions[i]);
				}
				childNode.SetAttribute("height", XmlTools.Format(_data.Heights[i]));
				childNode.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[i]));
			}
			XmlElement legendNode = xmlDoc.CreateElement("legend");
			rendererNode.AppendChild(legendNode);
			legendNode.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			legendNode.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			legendNode.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			// A null title or subtitle is left out. Loading then gives an empty string, because
			// the XML LoadData defaults both to "".
			if(_data.LegendTitle != null)
				legendNode.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				legendNode.SetAttribute("subtitle", _data.LegendSubtitle);
			return rendererNode;
		}

		/// <summary>
		/// The XML element and path queue are not used. Importing does the same as the stream-only
		/// FinishImport, which does nothing.
		/// </summary>
		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			FinishImport(source, keyRewriteTable);
		}

		public void TestRealloc(Dictionary<string, long> updates)
		{
		}

		public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
		}
		#endregion

		/// <summary>
		/// Holds a deep-cloned copy of the settings for undo. Its MemorySize is an estimate for
		/// undo bookkeeping, not an exact byte count.
		/// </summary>
		class Memento : IMemento
		{
			public PrismRendererData Data;

			/// <summary>
			/// Example: with 2 categories, 2 brushes, 2 heights and 2 captions, the estimate is 328
			/// + 2×sizeof(CategoryRange) + 40 + 8 + 128 + 256. Null arrays add nothing.
			/// </summary>
			public unsafe int MemorySize
			{
				get
				{
					int size = 328;										// Fixed fields and strings
					if (Data.Categories != null)
						size += Data.Categories.Length * (int)sizeof(CategoryRange);
					if (Data.Brushes != null)
						size += Data.Brushes.Length * 20;				// Just roughly - color and enum
					if (Data.Heights != null)
						size += Data.Heights.Length * 4;				// 4 bytes per float
					if (Data.CategoryCaptions != null)
						size += Data.CategoryCaptions.Length * 64;		// Rough estimate per caption
					size += 256;										// Rounding overhead, etc.
					return size;
				}
			}
		}
	}
}
