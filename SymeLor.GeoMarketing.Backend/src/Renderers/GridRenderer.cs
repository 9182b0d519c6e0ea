/*
 * Renders a layer's numeric column as a grid of coloured cells that can be raised into relief.
 * Object values are projected, spread onto a regular cell grid by one of five projection modes,
 * optionally Gaussian-smoothed, and classified into category brushes when drawn. CacheGrid builds
 * the grid lazily through CalculateGrid and the FillGrid_* methods and keeps it in the _cached*
 * fields, which drawing, fitting and partitioning read under ThreadSync. Event handlers either
 * drop the whole cache or mark single cells with negative infinity, which DrawGridTile hands to
 * RecalcUpdatesInGrid on first use. All settings live in one GridRendererData object, read and
 * written by binary and XML serialization, transactional getters and setters, undo mementos and
 * the legend code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Each cache holds two grids: the unsmoothed per-cell values and the smoothed grid used for
	/// drawing. Both span GridSize plus a margin of borderSize cells on every side. In both, NaN
	/// means no data reaches the cell and negative infinity means the cell waits for recalculation.
	/// </summary>
	internal class GridRenderer: IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		/// <summary>
		/// Project member whose transactions and locks guard the public getters and setters. For
		/// map-layer renderers this is the layout that contains the map.
		/// </summary>
		private ProjectMember _owner;
		/// <summary>
		/// Map layer being drawn; null when the renderer is built for a plain layer. Grid
		/// computations read the map projection and object visibility through it.
		/// </summary>
		private MapLayer _mapLayer;
		private Layer _layer;
		private bool _disposed;
		/// <summary>
		/// Value stored and returned by WriteBackInternalOffset. The XML constructors set it to 1,
		/// and so does CreateXml when saving blocks.
		/// </summary>
		private long _writeBackInternalOffset;
		/// <summary>
		/// Projection the cached grid was built for. If it differs from the map's current
		/// projection, the cache counts as stale.
		/// </summary>
		private IProjection _cachedProjection;
		/// <summary>
		/// Smoothed grid used for drawing, indexed [column, row] with row 0 at the bottom. When no
		/// smoothing applies it is the same array as _cachedUnsmoothedGrid.
		/// </summary>
		private float[,] _cachedGrid;
		/// <summary>
		/// Per-cell values before smoothing. Partial updates refill this array first and then
		/// re-smooth the affected cells of the drawing grid from it.
		/// </summary>
		private float[,] _cachedUnsmoothedGrid;
		/// <summary>
		/// Largest absolute cell value. Draw divides the height by it, so the cell with the largest
		/// magnitude reaches the full configured height.
		/// </summary>
		private float _gridMaxValue;
		private GridRendererData _data;
		/// <summary>
		/// Projected width and height of one cell; both are zero when the grid is empty.
		/// </summary>
		private SizeF _stepSize = new SizeF();
		/// <summary>
		/// Projected extent of the data, kept so RecalcUpdatesInGrid can pass it on to the fill
		/// methods.
		/// </summary>
		private RectF _cachedProjBox = new RectF();
		/// <summary>
		/// Projected coordinate of the lower-left corner of cell [0, 0], which lies borderSize
		/// cells outside the data extent.
		/// </summary>
		private PointF _origin = new PointF();

		/// <summary>
		/// Multiples of pi/4 that split the view direction into eight sectors. Draw uses a
		/// different tile traversal order in each sector.
		/// </summary>
		private const double Rad45 = 0.7853981633974483;
		private const double Rad90 = 1.5707963267948966;
		private const double Rad135 = 2.356194490192345;
		private const double Rad180 = 3.141592653589793;
		private const double Rad225 = 3.9269908169872414;
		private const double Rad270 = 4.71238898038469;
		private const double Rad315 = 5.497787143782138;
		private const double Rad360 = 6.283185307179586;

		/// <summary>
		/// Builds a renderer owned directly by a layer from its binary settings. _mapLayer stays
		/// null, and the legend fonts in the record are not copied anywhere.
		/// </summary>
		public GridRenderer(Layer owner, BinaryReader br, long offset)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			_writeBackInternalOffset = offset;
			LoadData(br, null);
		}

		/// <summary>
		/// Builds a renderer for a map layer; its owner becomes the layout that contains the map.
		/// The legend fonts stored in the binary record are copied into legendSettings when one is
		/// given.
		/// </summary>
		public GridRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_writeBackInternalOffset = offset;
			LoadData(br, legendSettings);
		}

		/// <summary>
		/// Both XML constructors set the write-back offset to 1, the same value CreateXml sets when
		/// saving blocks.
		/// </summary>
		public GridRenderer(Layer owner, XmlElement element)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			_writeBackInternalOffset = 1;
			LoadData(element);
		}

		public GridRenderer(MapLayer owner, XmlElement element)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_writeBackInternalOffset = 1;
			LoadData(element);
		}

		#region Event Stuff
		
		/// <summary>
		/// Reports the map layer's change path when the renderer is attached to one, otherwise the
		/// layer's.
		/// </summary>
		public object[] ChangePath
		{
			get
			{
				if (_mapLayer != null)
					return _mapLayer.ChangePath;
				else
					return _layer.ChangePath;
			}
		}

		/// <summary>
		/// Every event from this renderer is kept for replay.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}
				
		#endregion
	
		#region Initialization

		/// <summary>
		/// Parses the gridRenderer element that CreateXml writes, using the listed defaults for
		/// absent attributes. Every category is given the renderer-wide bound inclusion mode.
		/// </summary>
		private void LoadData(XmlElement element)
		{
			// The grid depends on the settings being replaced, so any cached grid is dropped
			// first.
			UncacheGrid();
			_data = new GridRendererData();

			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.GridProjectionMode = XmlTools.ParseEnumAttribute<GridProjectionMode>(element, "gridProjection", GridProjectionMode.ProportionalSum);
			_data.GridSize = new Size(XmlTools.ParseIntAttribute(element, "gridWidth", 1), XmlTools.ParseIntAttribute(element, "gridHeight", 1));
			_data.SmoothRadius = XmlTools.ParseFloatAttribute(element, "smoothRadius", 0.0f);
			_data.Height = XmlTools.ParseFloatAttribute(element, "height", 0.0f);
			_data.DrawEmptyCells = XmlTools.ParseBooleanAttribute(element, "drawEmptyCells", false);
			_data.DrawOutlines = XmlTools.ParseBooleanAttribute(element, "drawGridLines", true);
			_data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.LessEqual);
			
			List<CategoryRange> range = new List<CategoryRange>();
			List<string> captions = new List<string>();
			List<BrushDescription> brushes = new List<BrushDescription>();

			// Ranges, captions and brushes are collected side by side, so index i refers to the
			// same class in all three arrays.
			foreach (XmlElement categoryElement in element.SelectNodes("category"))
			{
				CategoryRange cr = new CategoryRange();
				cr.InclusionMode = _data.BoundInclusionMode;
				cr.LowerBound = XmlTools.ParseDecimalAttribute(categoryElement, "lower", 0);
				cr.UpperBound = XmlTools.ParseDecimalAttribute(categoryElement, "upper", 0);
				range.Add(cr);

				captions.Add(XmlTools.GetStringAttribute(categoryElement, "description", ""));
				XmlElement brushElement = (XmlElement)categoryElement.SelectSingleNode("brush");
				if (brushElement != null)
				{
					brushes.Add(XmlTools.ParseBrushElement(brushElement));
				}
				else
				{
					brushes.Add(BrushDescription.CreateDefault());
				}
			}
			
			_data.Categories = range.ToArray();
			_data.Brushes = brushes.ToArray();
			_data.CategoryCaptions = captions.ToArray();
			
			// The legend element is optional. Without it, the legend fields keep whatever
			// GridRendererData's constructor set.
			XmlElement legendElement = (XmlElement)element.SelectSingleNode("legend");
			if (legendElement != null)
			{
				_data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendElement, "autoText", true);
				_data.LegendColumns = XmlTools.ParseIntAttribute(legendElement, "columns", 1);
				_data.LegendTitle = XmlTools.GetStringAttribute(legendElement, "title", "");
				_data.LegendSubtitle = XmlTools.GetStringAttribute(legendElement, "subtitle", "");
			}
		}

		/// <summary>
		/// Reads the binary layout that SaveTo writes, in the same order. First come the
		/// grid-specific record, the category renderer record and the legend title and subtitle
		/// bytes. Then, per category, a range record, a 32-bit caption length, the UTF-8 caption
		/// bytes and a brush record. A null reader yields default settings; CreateCopy relies on
		/// this before it sets the copied data.
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			UncacheGrid();

			if (br != null)
			{
				_data = new GridRendererData();

				RGX_GridSpecificData rgx_gsd = RGX_GridSpecificData.ReadFrom(br);
				_data.GridProjectionMode = (GridProjectionMode)rgx_gsd.GridProjectionMode;
				_data.GridSize = new Size(rgx_gsd.GridWidth, rgx_gsd.GridHeight);
				_data.SmoothRadius = rgx_gsd.SmoothRadius;
				_data.Height = rgx_gsd.Height;
				_data.DrawEmptyCells = rgx_gsd.DrawEmptyCells != 0;
				_data.DrawOutlines = rgx_gsd.DrawOutlines != 0;

				RGX_CategoryRenderer rgx_cr = RGX_CategoryRenderer.ReadFrom(br);
				// Rejects a category count that is negative or that could not fit in the remaining
				// stream. This happens before arrays of that length are allocated.
				CheckCategoryCount(br, rgx_cr.CategoryCount);
				_data.ColumnID = rgx_cr.ColumnID;
				_data.Categories = new CategoryRange[rgx_cr.CategoryCount];
				_data.CategoryCaptions = new string[rgx_cr.CategoryCount];
				_data.BoundInclusionMode = (BoundInclusionMode)rgx_cr.BoundInclusionMode;
				_data.Brushes = new BrushDescription[rgx_cr.CategoryCount];
				if (legendSettings != null)
				{
					// Only loading copies fonts out of the record; SaveTo always writes default
					// fonts.
					legendSettings.Heading1Font = rgx_cr.LegendTitleFont.ToFontDescription();
					legendSettings.Heading2Font = rgx_cr.LegendSubtitleFont.ToFontDescription();
                    legendSettings.Heading3Font = legendSettings.NormalFont = rgx_cr.LegendItemFont.ToFontDescription();
				}
				_data.LegendColumns = rgx_cr.LegendColumns;
				_data.AdjustLegendAutomatically = rgx_cr.AdjustLegendAutomatically != 0;
				// The title and subtitle lengths are checked against the remaining bytes at one
				// byte per element before the UTF-8 text is read.
				_data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(CheckLength(br, rgx_cr.TitleLength, 1)));
				_data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(CheckLength(br, rgx_cr.SubtitleLength, 1)));

				for (int i = 0; i < rgx_cr.CategoryCount; i++)
				{
					RGX_CategoryRange rgx_categoryRange = RGX_CategoryRange.ReadFrom(br);
					// CategoryRange is an unmanaged struct (sizeof is taken on it). Its fields are
					// therefore set in place on the array element.
					_data.Categories[i].LowerBound = rgx_categoryRange.LowerBound;
					_data.Categories[i].UpperBound = rgx_categoryRange.UpperBound;
					_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
					int captionLength = br.ReadInt32();
					_data.CategoryCaptions[i] = Encoding.UTF8.GetString(br.ReadBytes(CheckLength(br, captionLength, 1)));
					_data.Brushes[i] = RGX_BrushDescription.ReadFrom(br).ToBrushDescription();
				}
			}
			else
			{
				_data = new GridRendererData();
			}
		}

		/// <summary>
		/// Each category needs at least a range record, a 4-byte caption length and a brush record.
		/// That sum is the smallest per-element size, since a caption may be empty.
		/// </summary>
		private static unsafe void CheckCategoryCount(BinaryReader br, int count)
		{
			CheckLength(br, count, sizeof(RGX_CategoryRange) + 4 + sizeof(RGX_BrushDescription));
		}

		/// <summary>
		/// Throws InvalidDataException when count is negative. On seekable streams it also throws
		/// when count * elementSize exceeds the unread bytes; the product is taken in long, so
		/// large counts cannot wrap. Example: count 10 with elementSize 1 and 5 bytes left throws.
		/// Returns count so callers can use it inline.
		/// </summary>
		private static int CheckLength(BinaryReader br, int count, int elementSize)
		{
			if (count < 0 || (br.BaseStream.CanSeek && (long)count * elementSize > br.BaseStream.Length - br.BaseStream.Position))
				throw new InvalidDataException();
			return count;
		}
		
		/// <summary>
		/// Event subscriptions need the layer, so they are only made when one is known.
		/// </summary>
		public void InitDependencies()
		{
			if (_layer != null)
				RegisterEvents();
		}
		
		#endregion
		
		#region Export and Copy

		/// <summary>
		/// Writes the type code and payload size, then the payload in the exact order
		/// LoadData(BinaryReader, ...) reads it. GetDataSize must match the bytes written here.
		/// </summary>
		public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			bw.Write(Type);
			bw.Write(GetDataSize(exportHints));

			{
				RGX_GridSpecificData rgx_gsd = new RGX_GridSpecificData();
				rgx_gsd.DrawEmptyCells = (byte)(_data.DrawEmptyCells ? 1 : 0);
				rgx_gsd.DrawOutlines = (byte)(_data.DrawOutlines ? 1 : 0);
				rgx_gsd.GridHeight = _data.GridSize.Height;
				rgx_gsd.GridProjectionMode = (byte)_data.GridProjectionMode;
				rgx_gsd.GridWidth = _data.GridSize.Width;
				rgx_gsd.Height = _data.Height;
				rgx_gsd.SmoothRadius = _data.SmoothRadius;
				rgx_gsd.WriteTo(bw);
			}

			{
				RGX_CategoryRenderer rgx_cr = new RGX_CategoryRenderer();
				rgx_cr.BoundInclusionMode = (byte)_data.BoundInclusionMode;
				rgx_cr.CategoryCount = _data.Categories.Length;
				rgx_cr.ColumnID = _data.ColumnID;
				rgx_cr.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
				rgx_cr.ShowLegendObjectCounts = 0;
				// The field is one byte wide, so more than 255 legend columns are stored as 255.
				rgx_cr.LegendColumns = (byte)(_data.LegendColumns > 255 ? 255 : _data.LegendColumns);
				// This renderer keeps neither fonts nor object counts, so fixed default values are
				// written.
				rgx_cr.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
				rgx_cr.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
                rgx_cr.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
				byte[] legendTitle = Encoding.UTF8.GetBytes(_data.LegendTitle);
				byte[] legendSubtitle = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
				// Lengths come from the encoded byte arrays, not the string lengths, because UTF-8
				// may use several bytes per character.
				rgx_cr.TitleLength = legendTitle.Length;
				rgx_cr.SubtitleLength = legendSubtitle.Length;

				rgx_cr.WriteTo(bw);
				bw.Write(legendTitle);
				bw.Write(legendSubtitle);

				for (int i = 0; i < _data.Categories.Length; i++)
				{
					RGX_CategoryRange categoryRange = new RGX_CategoryRange();
					categoryRange.LowerBound = _data.Categories[i].LowerBound;
					categoryRange.UpperBound = _data.Categories[i].UpperBound;
					categoryRange.WriteTo(bw);
				
					byte[] captionBytes = Encoding.UTF8.GetBytes(_data.CategoryCaptions[i]);
					bw.Write(captionBytes.Length);
					bw.Write(captionBytes);

					RGX_BrushDescription rgx_brush = new RGX_BrushDescription(_data.Brushes[i]);
					rgx_brush.WriteTo(bw);
				}
			}
		}

		/// <summary>
		/// Adds the fixed record sizes and the variable UTF-8 text. Per category this is a range
		/// record, a brush record, the 4-byte caption length and the caption bytes. Example: two
		/// categories with 3- and 5-byte captions add 2 * (range + brush) + 8 + 8. The type code
		/// and the size written ahead of the payload are not counted.
		/// </summary>
		public unsafe int GetDataSize(object exportHints)
		{
			int size = sizeof(RGX_GridSpecificData) + sizeof(RGX_CategoryRenderer);
			size += Encoding.UTF8.GetByteCount(_data.LegendTitle);
			size += Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			size += _data.Categories.Length * (sizeof(RGX_CategoryRange) + sizeof(RGX_BrushDescription));
			
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				size += 4;
				size += Encoding.UTF8.GetByteCount(_data.CategoryCaptions[i]);
			}
			return size;
		}
		#endregion
		
		#region Drawing
		
		/// <summary>
		/// Draws each grid cell in the visible part of geoBox as a filled quadrilateral. When the
		/// map is tilted, cell corners are lifted by their values. Cells are visited in an order
		/// chosen from the view direction, and later tiles paint over earlier ones.
		/// </summary>
		public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			CacheGrid();
				
			drawManager.LayerType = LayerType.Polygon;
			drawManager.InitPens(1);
			drawManager.SetupPen(0, PenDescription.CreateDefault());
			
			// Pen slots 0 to n-1 outline category cells. Slot n is the grey grid pen, used for
			// cells without a category. Brush slots match category indices.
			drawManager.InitPens(_data.Categories.Length + 1);
			drawManager.InitBrushes(_data.Categories.Length);
			
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				if (i >= _data.Brushes.Length)
				{
					drawManager.SetupBrush(i, BrushDescription.CreateDefault());
					drawManager.SetupPen(i, PenDescription.CreateDefault());
				}
				else
				{
					drawManager.SetupBrush(i, _data.Brushes[i]);
					PenDescription pen = PenDescription.CreateDefault();
					Color c = _data.Brushes[i].Foreground;
					// Outline pens are the brush colour at three quarters brightness, fully
					// opaque. Example: (200, 100, 40) becomes (150, 75, 30).
					c = Color.FromArgb(255, c.R * 3 / 4, c.G * 3 / 4, c.B * 3 / 4);
					pen.Parts[0].Foreground = c;
					drawManager.SetupPen(i, pen);
				}
			}
			
			PenDescription gridPen = PenDescription.CreateDefault();
			gridPen.Parts[0].Foreground = Color.FromArgb(255, 191, 191, 191);
			drawManager.SetupPen(_data.Categories.Length, gridPen);
			
			// Height is a percentage of half the grid diagonal, scaled by the sine of the tilt.
			// Example: Height 50, a tilt of 90 degrees and a 3000 by 4000 projected grid give 0.5
			// * 2500 = 1250 projected units.
			float heightL = _data.Height * (float)System.Math.Sin(drawManager.Transformation.TiltAngle);
			heightL /= 100.0f;
				
			float projWidth = _data.GridSize.Width * _stepSize.Width;
			float projHeight = _data.GridSize.Height * _stepSize.Height;
			float projRadius = (float)System.Math.Sqrt(projWidth * projWidth + projHeight * projHeight);
			heightL *= projRadius / 2.0f;
			
			// The height is converted to layout units and divided by the grid's largest magnitude.
			// A cell with that magnitude is then raised by the full height, and other cells
			// proportionally.
			float heightA = (float) Map.GeoToLayout(drawManager.Transformation, heightL);
			
			if (_gridMaxValue > 0)
				heightA = heightA / _gridMaxValue;
			
			// Splits the lift into x and y along the tilt axis. Without tilt both parts are zero,
			// and DrawGridTile skips the height step.
			SizeF heightOffset = new SizeF();
			heightOffset.Width = (float)System.Math.Sin(drawManager.Transformation.TiltAxisAngle) * heightA;
			heightOffset.Height = (float)System.Math.Cos(drawManager.Transformation.TiltAxisAngle) * heightA;
					
			PointF[] cellCache = new PointF[4];
			Point[] roundedCache = new Point[4];
			// View direction relative to the grid, wrapped once into [0, 2pi). A value more than
			// one turn out of range is not wrapped further.
			double axisAngleShifted = drawManager.Transformation.RotationAngle - drawManager.Transformation.TiltAxisAngle;
			if (axisAngleShifted >= Rad360)
				axisAngleShifted -= Rad360;
			if (axisAngleShifted < 0)
				axisAngleShifted += Rad360;

			// Turns the visible box into a cell index range clamped to the grid. If the range
			// comes out inverted, for instance when the box lies wholly beside the grid, the whole
			// grid is traversed instead.
			RectF box = _cachedProjection.Project(geoBox);
			int leftC = (int) Math.Floor((box.Left - _origin.X) / _stepSize.Width);
			if (leftC < 0)
				leftC = 0;
			int rightC = (int) Math.Ceiling((box.Right - _origin.X) / _stepSize.Width);
			if (rightC > _cachedGrid.GetLength(0))
				rightC = _cachedGrid.GetLength(0);
			// Row indices grow with projected y, so the top edge is rounded up and the bottom edge
			// down.
			int topC = (int) Math.Ceiling((box.Top - _origin.Y) / _stepSize.Height);
			if (topC > _cachedGrid.GetLength(1))
				topC = _cachedGrid.GetLength(1);
			int bottomC = (int) Math.Floor((box.Bottom - _origin.Y) / _stepSize.Height);
			if (bottomC < 0)
				bottomC = 0;
			if (leftC > rightC || bottomC > topC) {
				leftC = 0;
				rightC = _cachedGrid.GetLength(0);
				topC = _cachedGrid.GetLength(1);
				bottomC = 0;
			}

			// Each branch covers one 45-degree sector. It fixes which axis is the outer loop and
			// which way each axis runs. Cancellation is checked once per outer line.
			if (axisAngleShifted >= Rad315)
			{
				// Right/Top to Bottom/Left
				for (int y = topC-1; y >= bottomC; y--)
				{
					if (drawManager.Cancelled)
						return;
					
					for (int x = rightC-1; x >= leftC; x--)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad270)
			{
				// Right/Bottom to Left/Top
				for (int x = rightC-1; x >= leftC; x--)
				{
					if (drawManager.Cancelled)
						return;

					for (int y = topC-1; y >= bottomC; y--)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad225)
			{
				// Right/Bottom to Top/Left
				for (int x = rightC-1; x >= leftC; x--)
				{
					if (drawManager.Cancelled)
						return;

					for (int y = bottomC; y < topC; y++)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad180)
			{
				// Bottom/Right to Top/Left
				for (int y = bottomC; y < topC; y++)
				{
					if (drawManager.Cancelled)
						return;

					for (int x = rightC-1; x >= leftC; x--)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad135)
			{
				// Bottom/Left to Top/Right
				for (int y = bottomC; y < topC; y++)
				{
					if (drawManager.Cancelled)
						return;

					for (int x = leftC; x < rightC; x++)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad90)
			{
				// Left/Bottom to Right/Top
				for (int x = leftC; x < rightC; x++)
				{
					if (drawManager.Cancelled)
						return;

					for (int y = bottomC; y < topC; y++)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else if (axisAngleShifted >= Rad45)
			{
				// Left/Top to Right/Bottom
				for (int x = leftC; x < rightC; x++)
				{
					if (drawManager.Cancelled)
						return;

					for (int y = topC-1; y >= bottomC; y--)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
			else
			{
				// Top/Left to Right/Bottom
				for (int y = topC-1; y >= bottomC; y--)
				{
					if (drawManager.Cancelled)
						return;

					for (int x = leftC; x < rightC; x++)
					{
						DrawGridTile(drawManager, dmBuffer, x, y, heightOffset, cellCache, roundedCache);
					}
				}
			}
		}
		
		/// <summary>
		/// Draws one cell. Negative infinity means UncacheGrid(int) invalidated the cell, so every
		/// invalidated cell is rebuilt before the value is read. NaN cells are drawn only when
		/// DrawEmptyCells is set, and only inside the core GridSize area, never in the smoothing
		/// margin.
		/// </summary>
		private unsafe void DrawGridTile(DrawManager drawManager, DrawManagerBuffer dmBuffer, int x, int y, SizeF heightOffset, PointF[] cellCache, Point[] roundedCache)
		{
			if (float.IsNegativeInfinity(_cachedGrid[x, y]))
				RecalcUpdatesInGrid();
			if (float.IsNaN(_cachedGrid[x, y]))
			{
				if (!_data.DrawEmptyCells)
					return;
				
				// The margin is half the difference between the array width and GridSize.Width,
				// because CalculateGrid adds borderSize cells on each side.
				int gridBorderSize = (_cachedGrid.GetLength(0) - _data.GridSize.Width) / 2;
				if (x < gridBorderSize || x >= _data.GridSize.Width + gridBorderSize || y < gridBorderSize || y >= _data.GridSize.Height + gridBorderSize)
					return;
			}
				
			// Corners are taken in the order lower-left, lower-right, upper-right, upper-left in
			// projected space, then mapped to layout.
			cellCache[0] = drawManager.Transformation.ApplyForward(new PointF(_origin.X + x * _stepSize.Width, _origin.Y +  y * _stepSize.Height));
			cellCache[1] = drawManager.Transformation.ApplyForward(new PointF(_origin.X + (x + 1) * _stepSize.Width, _origin.Y + y * _stepSize.Height));
			cellCache[2] = drawManager.Transformation.ApplyForward(new PointF(_origin.X + (x + 1) * _stepSize.Width, _origin.Y + (y + 1) * _stepSize.Height));
			cellCache[3] = drawManager.Transformation.ApplyForward(new PointF(_origin.X + x * _stepSize.Width, _origin.Y + (y + 1) * _stepSize.Height));

			float val = GridAt(x, y);
			float val2;
			
			// Each corner is raised by the mean of the four cells that share it, so neighbouring
			// tiles meet at the same height. Example: a cell of 4 whose neighbours at one corner
			// hold 2, 0 and 2 lifts that corner by 2 times the offset.
			if (heightOffset.Width != 0 || heightOffset.Height != 0)
			{
				val2 = 0.25f * (val + GridAt(x - 1, y) + GridAt(x, y - 1) + GridAt(x - 1, y - 1));
				cellCache[0].X += heightOffset.Width * val2;
				cellCache[0].Y += heightOffset.Height * val2;
				
				val2 = 0.25f * (val + GridAt(x + 1, y) + GridAt(x, y - 1) + GridAt(x + 1, y - 1));
				cellCache[1].X += heightOffset.Width * val2;
				cellCache[1].Y += heightOffset.Height * val2;
				
				val2 = 0.25f * (val + GridAt(x + 1, y) + GridAt(x, y + 1) + GridAt(x + 1, y + 1));
				cellCache[2].X += heightOffset.Width * val2;
				cellCache[2].Y += heightOffset.Height * val2;
				
				val2 = 0.25f * (val + GridAt(x - 1, y) + GridAt(x, y + 1) + GridAt(x - 1, y + 1));
				cellCache[3].X += heightOffset.Width * val2;
				cellCache[3].Y += heightOffset.Height * val2;
			}
			
			drawManager.ClearObject(dmBuffer);
			// Classifies the raw cell value. Empty cells read as 0 through GridAt.
			int catInd = Column.GetCategoryIndex(Tools.SafeDecimalCast(val), _data.Categories);
			
			// Corners are snapped to clip-box pixels before the pixel polygon is drawn.
			for (int i = 0; i < 4; i++)
				roundedCache[i] = drawManager.LDC.FromLayoutToClipBoxPixel(cellCache[i]);
			
			fixed (Point* ptr = roundedCache)
			{
				// A cell with no category (negative index) is outlined with the grey grid pen in
				// slot Categories.Length.
				if (_data.DrawOutlines)
					drawManager.DrawPixelPolygon(ptr, 4, catInd, catInd < 0 ? _data.Categories.Length : catInd);
				else
					drawManager.DrawPixelPolygon(ptr, 4, catInd, -1);
			}

		}
		
		/// <summary>
		/// Reads a cell for height averaging. Outside the array it returns 0, except in TPS mode,
		/// where it repeats the nearest edge cell. NaN cells read as 0. Example: in TPS mode
		/// GridAt(-1, 3) returns GridAt(0, 3).
		/// </summary>
		private float GridAt(int x, int y)
		{			
			if (x < 0)
			{
				if (_data.GridProjectionMode == GridProjectionMode.TPS)
					return GridAt(0, y);
				else
					return 0.0f;
			}

			if (y < 0)
			{
				if (_data.GridProjectionMode == GridProjectionMode.TPS)
					return GridAt(x, 0);
				else
					return 0.0f;
			}

			if (x >= _cachedGrid.GetLength(0))
			{
				if (_data.GridProjectionMode == GridProjectionMode.TPS)
					return GridAt(_cachedGrid.GetLength(0) - 1, y);
				else
					return 0.0f;
			}

			if (y >= _cachedGrid.GetLength(1))
			{
				if (_data.GridProjectionMode == GridProjectionMode.TPS)
					return GridAt(x, _cachedGrid.GetLength(1) - 1);
				else
					return 0.0f;
			}

			if (float.IsNaN(_cachedGrid[x, y]))
				return 0.0f;
			
			return _cachedGrid[x, y];
		}

		#region Empty stuff
		/// <summary>
		/// The selection, index and region hooks below have no effect for this renderer. This
		/// overload only looks up the layer's current user view before calling the empty one.
		/// </summary>
		public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}
		
		public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
		}

		public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
		{
		}
		
		public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
		}
		
		#endregion
		
		#endregion
		
		#region Misc
		
		public long WriteBackInternalOffset
		{
			get
			{
				return _writeBackInternalOffset;
			}
			set
			{
				_writeBackInternalOffset = value;
			}
		}

		/// <summary>
		/// Drops the cached grid and then disposes, which also removes every event subscription.
		/// </summary>
		public void Revert()
		{
			UncacheGrid();
			Dispose();
		}

		public bool AllowLabel(int unsortedObjectIndex)
		{
			return true;
		}

		/// <summary>
		/// Labels are centred on the given point without adjustment.
		/// </summary>
		public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref System.Drawing.ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
		{
			alignment = System.Drawing.ContentAlignment.MiddleCenter;
			return labelPoint;
		}
		
		/// <summary>
		/// Returns the layout rectangle of the core grid area, without the smoothing margin. It is
		/// widened on the side toward which raised cells are shifted. An empty grid returns an
		/// inverted infinite rectangle.
		/// </summary>
		public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
		{
			CacheGrid();
			
			if (_stepSize.Width == 0 && _stepSize.Height == 0)
				return new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			
			Map m = skinItem.Map as Map;
			Transformation t = m.Transformation;
			
			int gridBorderSize = (_cachedGrid.GetLength(0) - _data.GridSize.Width) / 2;
			RectF origBox = new RectF(
				_origin.X + gridBorderSize * _stepSize.Width, 
				_origin.Y + _stepSize.Height * (gridBorderSize + _data.GridSize.Height),
				_origin.X + _stepSize.Width * (_data.GridSize.Width + gridBorderSize),
				_origin.Y + gridBorderSize * _stepSize.Height);
			
			RectF relevantBox = t.ApplyForward(origBox, true);
			
			// Uses the same height scale as Draw (a percentage of half the diagonal, hence 200).
			// It is not divided by the grid maximum, because the tallest cell is lifted by exactly
			// this amount.
			float heightL = (float)Map.GeoToLayout(t, _data.Height * Math.Sin(t.TiltAngle));
			float projWidth = _data.GridSize.Width * _stepSize.Width;
			float projHeight = _data.GridSize.Height * _stepSize.Height;
			float projRadius = (float)System.Math.Sqrt(projWidth * projWidth + projHeight * projHeight);
			heightL *= projRadius / 200.0f;
			
			SizeF heightOffset = new SizeF();
			heightOffset.Width = (float)System.Math.Sin(t.TiltAxisAngle) * heightL;
			heightOffset.Height = (float)System.Math.Cos(t.TiltAxisAngle) * heightL;

			// Only the side the offset points to is extended. A positive width moves raised
			// corners to the right, so the right edge grows.
			if (heightOffset.Width > 0)
				relevantBox.Right = relevantBox.Right + heightOffset.Width;
			else
				relevantBox.Left = relevantBox.Left + heightOffset.Width;
			if (heightOffset.Height > 0)
				relevantBox.Top = relevantBox.Top + heightOffset.Height;
			else
				relevantBox.Bottom = relevantBox.Bottom + heightOffset.Height;
			return relevantBox;
		}
		
		/// <summary>
		/// Estimates how far drawing reaches beyond a reference point, in layout units. The reach
		/// is one cell plus the smoothing margin in every direction. The height offset is added on
		/// one side of each axis, chosen by the sign of that offset component.
		/// </summary>
		public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
		{
			CacheGrid();

			PointF projOrigin = proj.Project(refPoint);
			RectF projStep = new RectF(projOrigin.X, projOrigin.Y + _stepSize.Height, projOrigin.X + _stepSize.Width, projOrigin.Y);
			
			RectF layoutSpaceStep = transf.ApplyForward(projStep, true);			
			
			float sizeX = layoutSpaceStep.AbsWidth;
			float sizeY = layoutSpaceStep.AbsHeight;
			
			// Margin in cells, by the same formula as CalculateGrid. Example: a 300 by 400 grid
			// has a diagonal of 500, and SmoothRadius 20 gives round(500 * 20 * 0.001) = 10 cells.
			int borderSize = (int) System.Math.Round( System.Math.Sqrt(_data.GridSize.Width * _data.GridSize.Width + _data.GridSize.Height * _data.GridSize.Height) * _data.SmoothRadius * 0.001);
			RECTANGLE rect = new RECTANGLE();
			rect.Left = -(int)System.Math.Ceiling((1 + borderSize) * sizeX);
			rect.Top = (int)System.Math.Ceiling((1 + borderSize) * sizeY);
			rect.Right = (int)System.Math.Ceiling((1 + borderSize) * sizeX);
			rect.Bottom = -(int)System.Math.Ceiling((1 + borderSize) * sizeY);
			
			float heightL = (float)Map.GeoToLayout(transf, _data.Height * Math.Sin(transf.TiltAngle));
			float projWidth = _data.GridSize.Width * _stepSize.Width;
			float projHeight = _data.GridSize.Height * _stepSize.Height;
			float projRadius = (float)System.Math.Sqrt(projWidth * projWidth + projHeight * projHeight);
			heightL *= projRadius / 200.0f;
			
			SizeF offset = new SizeF();
			offset.Width = (float)System.Math.Sin(transf.TiltAxisAngle) * heightL;
			offset.Height = (float)System.Math.Cos(transf.TiltAxisAngle) * heightL;
			
			if (offset.Width > 0)
				rect.Left = rect.Left - (int)System.Math.Ceiling(offset.Width);
			else
				rect.Right = rect.Right + (int)System.Math.Ceiling(-offset.Width);
			if (offset.Height > 0)
				rect.Bottom = rect.Bottom - (int)System.Math.Ceiling(offset.Height);
			else
				rect.Top = rect.Top + (int)System.Math.Ceiling(-offset.Height);
			return rect;
		}
		
		/// <summary>
		/// Creates an empty renderer for another map layer and copies this one's settings through
		/// SetParameter, which deep-clones them and pads brushes and captions.
		/// </summary>
		public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			GridRenderer copy = new GridRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			copy.RegisterEvents();
			return copy;
		}
	
		public IProjectMember Owner
		{
			get
			{
				return _owner;
			}
		}
		
		/// <summary>
		/// Lower and upper bound of each category, as two-element arrays.
		/// </summary>
		private decimal[][] Ranges
		{
			get
			{
				decimal[][] ranges = new decimal[_data.Categories.Length][];
				for (int i = 0; i < _data.Categories.Length; i++)
				{
					ranges[i] = GetCategoryRange(i);
				}
				return ranges;
			}
		}
		
		private decimal[] GetCategoryRange(int categoryIndex)
		{
			return new decimal[]{_data.Categories[categoryIndex].LowerBound, _data.Categories[categoryIndex].UpperBound};
		}
		
		#endregion

		#region Getter/Setter
		/// <summary>
		/// Answers parameter queries inside a read transaction; unknown keys return null.
		/// </summary>
		public object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction();
			try
			{
				_owner.ReadLock(ta);
				switch (paramKey)
				{
					case "DATA":
						// Returns a deep clone, so callers can edit the result without touching
						// the renderer's state.
						return _data.DeepClone();
					
					// Returns the projected width and height of the data extent, computed as in
					// CalculateGrid. The extent comes from visible objects when the map projection
					// differs from the layer default or the visibility check with -3 fails.
					// Otherwise it is the layer's projected bounding box.
					case "GRIDSIZE_KM":
                        _layer.ReadLock(ta);
						IProjection proj = _mapLayer.Map.Projection;
						RectF box;
						if (!_mapLayer.Map.Projection.Equals(_layer.DefaultProjection) ||
						    !_mapLayer.IsObjectVisible(-3))
						{
							box = new RectF(float.PositiveInfinity, 
							                       	float.NegativeInfinity, 
							                       	float.NegativeInfinity, 
							                       	float.PositiveInfinity);
							for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
							{
								if (_layer.IsDeletedOrGrouped_Impl(i) || !_mapLayer.IsObjectVisible_Impl(i))
									continue;
								
								// An object whose projected box already lies inside the
								// accumulated box cannot enlarge it, so its points are not
								// projected.
								if (box.ContainsL(proj.Project(_layer.GetGeoObjectBox_Unsorted_Impl(i))))
									continue;
								
								IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(i);
								foreach (Point[] part in obj.GetCoords())
									foreach (Point p in part)
									{
										box = box.AddL(proj.Project(p));
									}
							}
						}
						else
						{
							box = _layer.ProjectedBoundingBox;
						}
						return new SizeF(box.AbsWidth, box.AbsHeight);
					
					// Expects keys in this order: grid size, column id, projection mode, smooth
					// radius, partition type, bound inclusion mode and category count. The smooth
					// radius is unboxed as an int.
					case "PARTITION":
					{
						GridStatus gridStatus = new GridStatus();
						gridStatus.Size = (Size) keys[0];
						gridStatus.ColumnID = (int) keys[1];
						gridStatus.ProjectionMode = (GridProjectionMode) keys[2];
						gridStatus.SmoothRadius = (int) keys[3];
						PartitionType type = (PartitionType) keys[4];
						BoundInclusionMode inclusion = (BoundInclusionMode) keys[5];
						int categoryCount = (int) keys[6];
						
						return GetPartition(gridStatus, type, inclusion, categoryCount);
					}					
					
					// Fills default legend title, subtitle and captions into the GridRendererData
					// passed in keys[0] and returns that same object. The rules match
					// UpdateLegendAutoText. The caption array is replaced when its length does not
					// match the categories.
					case "LEGEND_DEFAULT_TEXTS":
					{
                        _layer.ReadLock(ta);
						GridRendererData data = (GridRendererData)keys[0];
						string captionFormat = null;
						IColumn column = _layer.GetColumnByID(data.ColumnID);
                        string prefix, suffix;
						if (column != null)
						{
                            prefix = column.Prefix;
                            suffix = column.Suffix;
							// Decimal columns show two more places than the column's own setting;
							// real and integer columns show four. Example: DecimalPlaces 2 without
							// thousand separators gives {0:f4}. Other column types fall back to
							// {0:n4}.
							switch (column.Type) {
								case ColumnType.TT_Real:
								case ColumnType.TT_Integer:
									if (column.ShowThousandSeparator)
										captionFormat = "{0:n4}";
									else
										captionFormat = "{0:f4}";
									break;
								case ColumnType.TT_Decimal:
									if (column.ShowThousandSeparator)
										captionFormat = "{0:n" + (column.DecimalPlaces + 2) + "}";
									else
										captionFormat = "{0:f" + (column.DecimalPlaces + 2) + "}";
									break;
							}
							data.LegendTitle = column.Name;
						}
						else
						{
                            prefix = "";
                            suffix = "";
							data.LegendTitle = "";
						}
						data.LegendSubtitle = _layer.Name;
						if (captionFormat == null)
							captionFormat = "{0:n4}";

                        if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
                        {
                            data.CategoryCaptions = new string[data.Categories.Length];
                        }
						// Captions use '#' to separate parts, which the legend places in separate
						// table cells. Example: LessEqual with upper bound 12.5 and format {0:f4}
						// gives "≤ # 12.5000".
						for (int i = 0; i < data.Categories.Length; i++)
						{
							switch (data.Categories[i].InclusionMode)
							{
								case BoundInclusionMode.Less:
									data.CategoryCaptions[i] = "< # " + prefix + string.Format(captionFormat, (float)data.Categories[i].UpperBound) + suffix;
									break;
								case BoundInclusionMode.Greater_Less:
									data.CategoryCaptions[i] = "> # " + prefix + string.Format(captionFormat, (float)data.Categories[i].LowerBound) + suffix;
									break;
								case BoundInclusionMode.LessEqual:
									data.CategoryCaptions[i] = "≤ # " + prefix + string.Format(captionFormat, (float)data.Categories[i].UpperBound) + suffix;
									break;
								case BoundInclusionMode.GreaterEqual_Less_Greater:
									data.CategoryCaptions[i] = "≥ # " + prefix + string.Format(captionFormat, (float)data.Categories[i].LowerBound) + suffix +
										" # - # < # " + prefix + string.Format(captionFormat, (float)data.Categories[i].UpperBound) + suffix;
									break;
								case BoundInclusionMode.Greater_LessEqual_Greater:
									data.CategoryCaptions[i] = "> # " + prefix + string.Format(captionFormat, (float)data.Categories[i].LowerBound) + suffix +
										" # - # ≤ # " + prefix + string.Format(captionFormat, (float)data.Categories[i].UpperBound) + suffix;
									break;
								default:
									data.CategoryCaptions[i] = "≥ # " + prefix + string.Format(captionFormat, (float)data.Categories[i].LowerBound) + suffix;
									break;
							}
						}
						return data;
					}
					default:
						return null;
				}
				
			}
			catch
			{
				// On failure the transaction is rolled back before the exception propagates.
				// CommitTransaction in the finally block runs on both paths.
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		
		/// <summary>
		/// Computes min, max and suggested class bounds for a grid with the requested parameters.
		/// When the parameters match the current settings the cached grid is reused; otherwise a
		/// separate grid is calculated and the cache is left untouched. Bounds are then built by
		/// the chosen method, and the outer bounds are widened to round values.
		/// </summary>
		private PartitionReply GetPartition(GridStatus gridStatus, PartitionType type, BoundInclusionMode inclusion, int categoryCount)
		{
			PartitionReply reply = new PartitionReply();

			reply.Categories = new CategoryRange[categoryCount];			
			
			// An empty layer returns zero-initialized categories with no min or max.
			if (_layer.LogicalObjectCount_Impl == 0)
				return reply;
			
			ThreadSync.Enter(this);
			try
			{
				// The cache is reused only for identical grid parameters. The smooth radius taken
				// from keys is an int compared with the float setting.
				if (gridStatus.Size == _data.GridSize &&
				    gridStatus.ColumnID == _data.ColumnID &&
				    gridStatus.ProjectionMode == _data.GridProjectionMode &&
				    gridStatus.SmoothRadius == _data.SmoothRadius)
				{
					CacheGrid();
					gridStatus.UnsmoothedGrid = _cachedUnsmoothedGrid;
					gridStatus.Grid = _cachedGrid;
					gridStatus.Origin = _origin;
					gridStatus.StepSize = _stepSize;
					// Projected box of the full array, margin included, with top above bottom.
					gridStatus.ProjectedBox = new RectF(_origin.X, _origin.Y + _cachedGrid.GetLength(1) * _stepSize.Height, _origin.X + _cachedGrid.GetLength(0) * _stepSize.Width, _origin.Y);
					gridStatus.HasEmptyCells = false;
					gridStatus.Minimum = float.PositiveInfinity;
					gridStatus.Maximum = float.NegativeInfinity;
					// The margin on each side is half the width difference, as in DrawGridTile.
					int borderSize = (gridStatus.Grid.GetLength(0) - gridStatus.Size.Width) / 2;
					// Min and max scan the whole array, margin included, while HasEmptyCells only
					// looks at the core area.
					for (int i = 0; i < _cachedGrid.GetLength(0); i++)
					{
						for (int j = 0; j < _cachedGrid.GetLength(1); j++)
						{
							if (float.IsNaN(_cachedGrid[i, j]))
							{
								if (!gridStatus.HasEmptyCells && i >= borderSize && i < gridStatus.Size.Width + borderSize && j >= borderSize && j < gridStatus.Size.Height + borderSize)
									gridStatus.HasEmptyCells = true;
								continue;
							}

							gridStatus.Minimum = Math.Min(gridStatus.Minimum, _cachedGrid[i, j]);
							gridStatus.Maximum = Math.Max(gridStatus.Maximum, _cachedGrid[i, j]);
						}
					}
				}
				else
				{
					CalculateGrid(gridStatus);
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}
			
			// If every cell is empty, the minimum stays positive infinity, and only the bare
			// category array is returned.
			if (float.IsInfinity(gridStatus.Minimum))
				return reply;
			
			reply.Minimum = Tools.SafeDecimalCast(gridStatus.Minimum);
			reply.Maximum = Tools.SafeDecimalCast(gridStatus.Maximum);

			// When no categories are requested, only min and max are reported.
			if (categoryCount == 0)
				return reply;
			
			for (int i = 0; i < reply.Categories.Length; i++)
				reply.Categories[i].InclusionMode = inclusion;

			// Partition methods read only Grid. Clearing this field drops the status object's
			// reference and leaves the cached arrays alone.
			gridStatus.UnsmoothedGrid = null;			
			reply.Counts = new int[reply.Categories.Length];
		
			switch (type)
			{
				case PartitionType.EqualDistance:
					CreateEqualDistancePartition(reply.Categories, gridStatus);
					break;
				case PartitionType.EqualCount:
					CreateEqualCountPartition(reply.Categories, gridStatus);
					break;
				case PartitionType.Jenks:
					CreateNaturalBreaksPartition(reply.Categories, gridStatus);
					break;
				case PartitionType.Logarithmic:
					CreateLogarithmicPartition(reply.Categories, gridStatus);
					break;
				case PartitionType.Statistical:
					CreateStatisticalPartition(reply.Categories, gridStatus);
					break;
				default:
					for (int i = 0; i < reply.Categories.Length; i++)
					{
						reply.Categories[i].LowerBound = 0;
						reply.Categories[i].UpperBound = 0;
					}
					return reply;
			}
			
			// Widens the outer bounds to the next multiple of their leading power of ten. Example:
			// lower -37 gives step -10 and walks -10, -20, -30, -40, so it becomes -40; upper 37
			// becomes 40. An upper that is already round, such as 30, still moves up to 40. A
			// non-negative lower becomes -0.00001 and a non-positive upper becomes 0.00001.
			decimal lower = reply.Categories[0].LowerBound;
			decimal upper = reply.Categories[reply.Categories.Length - 1].UpperBound;
			
			if (lower < 0.0M)
			{
				int power = (int)Math.Log10((double)-lower);
				decimal step = Tools.SafeDecimalCast(-Math.Pow(10.0, (double)power));
				decimal newLower = step;
				while (newLower >= lower)
				{
					newLower += step;
				}
				lower = newLower;
			}
			else
			{
				lower = -0.00001M;
			}
			
			if (upper > 0.0M)
			{
				int power = (int)Math.Log10((double)upper);
				decimal step = (decimal)System.Math.Pow(10.0, (double)power);
				decimal newUpper = step;
				while (newUpper <= upper)
				{
					newUpper += step;
				}
				upper = newUpper;
			}
			else
			{
				upper = 0.00001M;
			}
			
			reply.Categories[0].LowerBound = lower;
			reply.Categories[reply.Categories.Length - 1].UpperBound = upper;
			
			return reply;
		}
		
		/// <summary>
		/// Splits [min, max] into classes of equal width. Example: min 0, max 10 and four classes
		/// give bounds 0, 2.5, 5, 7.5 and 10.
		/// </summary>
		private void CreateEqualDistancePartition(CategoryRange[] classBounds, GridStatus gridStatus)
		{
			// Infinite extremes, left by an empty grid, are read as 0.
			decimal min = float.IsPositiveInfinity(gridStatus.Minimum) ? 0 : Tools.SafeDecimalCast(gridStatus.Minimum);
			decimal max = float.IsNegativeInfinity(gridStatus.Maximum) ? 0 : Tools.SafeDecimalCast(gridStatus.Maximum);

			decimal lb = min;
			decimal step = (max - min) / classBounds.Length;

			for (int i = 0; i < classBounds.Length; i++)
			{
				classBounds[i].LowerBound = lb;
				lb += step;
				classBounds[i].UpperBound = lb;
			}
			classBounds[classBounds.Length - 1].UpperBound = max; // Make sure there is no rounding error for the last upper bound
		}
		
		/// <summary>
		/// Places class breaks symmetrically around the mean, using the population standard
		/// deviation. The outer bounds are the data minimum and maximum. One class uses just min
		/// and max; two classes split at the mean.
		/// </summary>
		private void CreateStatisticalPartition(CategoryRange[] classBounds, GridStatus gridStatus)
		{
			double sum = 0;
			double sqrSum = 0;
			int count = 0;

			double min = double.MaxValue;
			double max = double.MinValue;

			for (int i = 0; i < gridStatus.Grid.GetLength(0); i++)
			{
				for (int j = 0; j < gridStatus.Grid.GetLength(1); j++)
				{
					if (float.IsNaN(gridStatus.Grid[i, j]))
						continue;
					
					count++;

					double val = gridStatus.Grid[i, j];
					sum += val;
					sqrSum += val * val;
					min = Math.Min(min, val);
					max = Math.Max(max, val);
				}
			}

			// With no data the bounds are left untouched.
			if (count == 0)
				return;
			
			decimal mean = Tools.SafeDecimalCast(sum / count);
			decimal stdDev = Tools.SafeDecimalCast(Math.Sqrt(sqrSum / count - (double)(mean * mean)));
			
			classBounds[0].LowerBound = Tools.SafeDecimalCast(min);
			classBounds[classBounds.Length-1].UpperBound = Tools.SafeDecimalCast(max);
			if (classBounds.Length == 1)
				return;
			
			if (classBounds.Length == 2)
			{
				classBounds[0].UpperBound = classBounds[1].LowerBound = mean;
				return;
			}

			// Interior breaks span four standard deviations in n - 2 equal steps, and start = n /
			// 2 centres them on the mean. Example: four classes give breaks at the mean minus two
			// deviations, the mean, and the mean plus two deviations.
			decimal step = (decimal)4 * stdDev / (decimal)(classBounds.Length - 2);
			decimal start = (decimal)0.5 * (decimal)classBounds.Length;
			
			for (int i = 1; i < classBounds.Length; i++)
			{
				classBounds[i].LowerBound = mean + (i - start) * step;
				classBounds[i - 1].UpperBound = classBounds[i].LowerBound;
			}
		}

		/// <summary>
		/// Chooses breaks so each class holds about the same number of cells. The cut search works
		/// on sorted indices. Each break is a NiceBound between the last value of one class and the
		/// first value of the next.
		/// </summary>
		private void CreateEqualCountPartition(CategoryRange[] classBounds, GridStatus gridStatus)
		{
			float[] values = new float[gridStatus.Grid.Length];

			int pos = 0;
			for (int i = 0; i < gridStatus.Grid.GetLength(0); i++)
			{
				for (int j = 0; j < gridStatus.Grid.GetLength(1); j++)
				{
					// Empty cells are mapped to negative infinity so they sort to the front, where
					// firstReal skips them.
					values[pos++] = float.IsNaN(gridStatus.Grid[i, j]) ? float.NegativeInfinity : gridStatus.Grid[i, j];
				}
			}

			Array.Sort(values);
			
			int firstReal = -1;
			pos = 0;
			for (; pos < values.Length; pos++)
			{
				if (!float.IsInfinity(values[pos]))
				{
					firstReal = pos;
					break;
				}
			}
			if (firstReal < 0)
				return;
			
			// classStarts[k] is the sorted index where class k begins; the first class starts at
			// the first real value.
			int[] classStarts = new int[classBounds.Length];
			classStarts[0] = firstReal;
			
			EqualCount_FindOptimalCut(values, classStarts, 0, classBounds.Length);

			classBounds[0].LowerBound = Tools.SafeDecimalCast(values[firstReal]);
			classBounds[classBounds.Length-1].UpperBound = Tools.SafeDecimalCast(values[values.Length - 1]);

			for (pos = 1; pos < classBounds.Length; pos++)
			{
				int posIndex = classStarts[pos];
				// A class that starts at the first value, or past the last, has no neighbour pair
				// to put a bound between, so the extreme value itself is used.
				if (posIndex == firstReal)
					classBounds[pos].LowerBound = Tools.SafeDecimalCast(values[firstReal]);
				else if (posIndex >= values.Length-1)
					classBounds[pos].LowerBound = Tools.SafeDecimalCast(values[values.Length - 1]);
				else
				{
					classBounds[pos].LowerBound = Column.NiceBound(Tools.SafeDecimalCast(values[posIndex - 1]), Tools.SafeDecimalCast(values[posIndex]), classBounds[pos].InclusionMode);
				}
				classBounds[pos - 1].UpperBound = classBounds[pos].LowerBound;
			}
		}

		/// <summary>
		/// Fills classStarts[from+1 .. to-1] so classes from..to-1 split the values as evenly as
		/// possible. A cut landing inside a run of equal values cannot separate them, so both ends
		/// of the run are tried. For each, the later cuts are recomputed recursively, and the set
		/// with the smaller squared size error is kept. Example: values 1,2,2,2,3,4 in two classes
		/// give target 3 inside the run of 2s. Cutting at 1 gives sizes 1 and 5 (error 8); cutting
		/// at 4 gives sizes 4 and 2 (error 2), so 4 is kept.
		/// </summary>
		internal void EqualCount_FindOptimalCut(float[] values, int[] classStarts, int from, int to)
		{
			// [from,to[
			
			if (from >= to - 1) // Must be in [1, classStarts.Length-1[
				return;
			
			int start = classStarts[from];
			// The range ends at the next fixed class start, or at the end of the data when to
			// reaches past the last class.
			int end = to >= classStarts.Length ? values.Length : classStarts[to];
			float countPerBucket = (float)(end - start) / (to - from);
			
			for (int i = from + 1; i < to; i++)
			{
				// Ideal start of class i, rounded from an equal share of the range. Example: start
				// 0, end 6 and three classes give starts 2 and 4.
				int target = (int)Math.Round(start + (i - from) * countPerBucket);
				
				// If target equals last classStart, then there would be one empty class
				if (target == classStarts[i - 1])
				{
					classStarts[i] = target;
					continue;
				}
				
				// A target at the very end leaves class i, and any class after it, empty; it is
				// accepted as is.
				if (target == values.Length)
				{
					classStarts[i] = target;
					continue;
				}
				
				// If target does not indicate a change, then there will exist a better solution where just the 
				// bucket limit is shifted one element to the left or one element to the right.
				// Either choice indeed only moves the square error by very little, so we do not really need to 
				// keep both configurations for further investigations.
				if (values[target - 1] != values[target])
				{
					classStarts[i] = target;
					continue;
				}

				float val = values[target];
				// Walks left to the first index of the run of values equal to values[target]. A
				// cut there puts the whole run in the upper class.
				int leftOfTarget = target - 1;
				while (leftOfTarget > 0 && values[leftOfTarget - 1] == val)
					leftOfTarget--;

				classStarts[i] = leftOfTarget;
				EqualCount_FindOptimalCut(values, classStarts, from, i);
				EqualCount_FindOptimalCut(values, classStarts, i, to);

				// Saves the left choice, because the right attempt overwrites classStarts in
				// place.
				int[] classStartsLeftBest = (int[])classStarts.Clone();
				float squareErrorLeft = 0;
				
				for (int j = from; j < to; j++)
				{
					int end2 = j >= classStarts.Length-1 
						? values.Length
						: classStarts[j+1];
					squareErrorLeft += (end2 - classStarts[j] - countPerBucket) * (end2 - classStarts[j] - countPerBucket);
				}
				
				// The right choice cuts just after the run, which puts the run in the lower class.
				int rightOfTarget = target;
				while (rightOfTarget < values.Length && values[rightOfTarget] == val)
					rightOfTarget++;
				classStarts[i] = rightOfTarget;

				EqualCount_FindOptimalCut(values, classStarts, from, i);
				EqualCount_FindOptimalCut(values, classStarts, i, to);

				float squareErrorRight = 0;
				for (int j = from; j < to; j++)
				{
					int end2 = j >= classStarts.Length-1
						? values.Length
						: classStarts[j+1];
					squareErrorRight += (end2 - classStarts[j] - countPerBucket) * (end2 - classStarts[j] - countPerBucket);
				}
				
				// Both branches return, because the two recursive attempts already placed every
				// cut after i. On a tie the left choice is kept.
				if (squareErrorRight < squareErrorLeft)
				{
					return;
				}
				else
				{
					// Restores the left choice for classes from..to-1 when it was at least as
					// good.
					Array.Copy(classStartsLeftBest, from, classStarts, from, to - from);
					return;
				}
			}
		}
		
		/// <summary>
		/// Makes breaks that are equal steps on a logarithmic scale between min and max. For
		/// all-negative data it works on magnitudes and negates the result. Example: min 1, max
		/// 1000 and three classes give 1, 10, 100, 1000; min -1000 and max -1 give -1000, -100,
		/// -10, -1.
		/// </summary>
		private void CreateLogarithmicPartition(CategoryRange[] classBounds, GridStatus gridStatus)
		{
			double min = gridStatus.Minimum;
			double max = gridStatus.Maximum;

			// All-zero data, or an empty grid with an infinite minimum, gives zero bounds.
			if ((min == 0 && max == 0) || double.IsInfinity(min))
			{
				for (int i = 0; i < classBounds.Length; i++)
				{
					classBounds[i].LowerBound = 0;
					classBounds[i].UpperBound = 0;
				}
				return;
			}

			// A maximum of exactly zero is replaced by the largest negative value, because the
			// logarithm of 0 has no finite value.
			if (max <= 0)
			{
				if (max == 0)
				{
					max = double.MinValue;
					for (int i = 0; i < gridStatus.Grid.GetLength(0); i++)
					{
						for (int j = 0; j < gridStatus.Grid.GetLength(1); j++)
						{
							if (!float.IsNaN(gridStatus.Grid[i, j]) && gridStatus.Grid[i, j] < 0)
								max = Math.Max(max, gridStatus.Grid[i, j]);
						}
					}
				}

				min = Math.Log(-min);
				max = Math.Log(-max);

				double lb = min;
				double step = (max - min) / classBounds.Length;

				for (int i = 0; i < classBounds.Length; i++)
				{
					classBounds[i].LowerBound = Tools.SafeDecimalCast(-Math.Exp(lb));
					lb += step;
					classBounds[i].UpperBound = Tools.SafeDecimalCast(-Math.Exp(lb));
				}
				
				// The outer bounds are reset to the exact data extremes, which undoes any
				// substitution made for zero.
				classBounds[0].LowerBound = Tools.SafeDecimalCast(gridStatus.Minimum);
				classBounds[classBounds.Length - 1].UpperBound = Tools.SafeDecimalCast(gridStatus.Maximum); // Make sure there is no rounding error for the last upper bound
			}
			else
			{
				// If min is not positive, the scale starts at the smallest positive value. The
				// first class's lower bound is still set back to the true minimum below.
				if (min <= 0)
				{
					min = double.MaxValue;
					for (int i = 0; i < gridStatus.Grid.GetLength(0); i++)
					{
						for (int j = 0; j < gridStatus.Grid.GetLength(1); j++)
						{
							if (!float.IsNaN(gridStatus.Grid[i, j]) && gridStatus.Grid[i, j] > 0)
								min = Math.Min(min, gridStatus.Grid[i, j]);
						}
					}
				}

				min = Math.Log(min);
				max = Math.Log(max);

				double lb = min;
				double step = (max - min) / classBounds.Length;

				for (int i = 0; i < classBounds.Length; i++)
				{
					classBounds[i].LowerBound = Tools.SafeDecimalCast(Math.Exp(lb));
					lb += step;
					classBounds[i].UpperBound = Tools.SafeDecimalCast(Math.Exp(lb));
				}
				
				classBounds[0].LowerBound = Tools.SafeDecimalCast(gridStatus.Minimum);
				classBounds[classBounds.Length - 1].UpperBound = Tools.SafeDecimalCast(gridStatus.Maximum); // Make sure there is no rounding error for the last upper bound
			}
		}

		/// <summary>
		/// Natural breaks by iteration: boundaries sit midway between class means, means are
		/// recomputed from the resulting classes, and this repeats until no boundary moves. If the
		/// value at the first-quartile position is positive, a second run does the same with
		/// geometric means on positive values. The result whose class sizes are closer to an equal
		/// count is used.
		/// </summary>
		private void CreateNaturalBreaksPartition(CategoryRange[] classBounds, GridStatus gridStatus)
		{
			float[] values = new float[gridStatus.Grid.Length];

			int pos = 0;
			for (int i = 0; i < gridStatus.Grid.GetLength(0); i++)
			{
				for (int j = 0; j < gridStatus.Grid.GetLength(1); j++)
				{
					values[pos++] = float.IsNaN(gridStatus.Grid[i, j]) ? float.NegativeInfinity : gridStatus.Grid[i, j];
				}
			}

			Array.Sort(values);

			int firstReal = -1;
			for (pos = 0; pos < values.Length; pos++)
			{
				if (!float.IsInfinity(values[pos]))
				{
					firstReal = pos;
					break;
				}
			}
			if (firstReal < 0)
				return;

			double min = values[firstReal];
			double max = values[values.Length - 1];

			bool done = false;
			bool logDone = false;
			// Unlike the equal-count search, these arrays hold only the n - 1 inner boundaries:
			// entry k is the sorted index where class k + 1 begins.
			int[] classStarts = new int[classBounds.Length - 1];
			int[] lastClassStarts = new int[classBounds.Length - 1];
			int[] logClassStarts = new int[classBounds.Length-1];
			int[] lastLogClassStarts = new int[classBounds.Length-1];
			double[] arithmMean = new double[classBounds.Length];
			double[] logMean = new double[classBounds.Length];
			
			// Initial arithmetic means are spread evenly from min to max. Example: min 0, max 90
			// and four classes give means 0, 30, 60, 90 and first boundaries at 15, 45 and 75.
			double step = (max - min) / (classBounds.Length-1);
			for (int i = 0; i < arithmMean.Length; i++)
			{
				arithmMean[i] = (double)min + step * i;
			}

			double pm1 = 0;
			int iter = 0;
			int i1 = 0;
			// Checks the value a quarter of the way through the real values; the logarithmic run
			// is only attempted when it is positive.
			if (values[firstReal + (values.Length - firstReal) / 4] > 0)
			{
				// pm1 is the smallest positive value and iter is its index. Geometric means start
				// there and never drop below it.
				for (i1 = firstReal; i1 < values.Length; i1++)
				{
					if (values[i1] > 0)
					{
						iter = i1;
						pm1 = values[i1];
						break;
					}
				}
	            
				// Initial geometric means grow by a constant factor from pm1 to max. Example: pm1
				// 1, max 1000 and four classes give 1, 10, 100, 1000, with first boundaries near
				// 3.16, 31.6 and 316.
				step = Math.Log(max / pm1) / (classBounds.Length - 1);
				
				for (pos = 0; pos < logMean.Length; pos++)
            	{
            	    logMean[pos] = (double)pm1 * Math.Exp(step * pos);
            	}
			}
			
			// Beginnend bei pos wird Zu-/Abnahme der Klassenzugehoerigkeit betrachtet	
			while (!done)
			{
				// Stops once a pass leaves every boundary where the previous pass put it.
				// lastClassStarts starts at zero, so the first pass continues unless every
				// boundary lands on index 0.
				done = true;
				
				for (pos = 0; pos < classBounds.Length-1; pos++)
				{
					float term = (float)((arithmMean[pos] + arithmMean[pos + 1]) / 2.0);
					// BinarySearch returns a matching index or the complement of the insertion
					// point; the complement is undone here.
					int offset = Array.BinarySearch(values, firstReal, values.Length - firstReal, term);
					if (offset < 0)
						offset = ~offset;
					classStarts[pos] = offset;

					if (classStarts[pos] != lastClassStarts[pos])
						done = false;
				}
				
				for (pos = 0; pos < classBounds.Length; pos++)
				{
					int range0 = pos == 0 ? firstReal : classStarts[pos - 1];
					int range1 = pos == (classBounds.Length-1) ? values.Length : classStarts[pos];
					// A class left empty keeps its previous mean.
					if (range0 != range1)
					{
						arithmMean[pos] = 0;
						for (int i = range0; i < range1; i++)
							arithmMean[pos] += values[i];
						arithmMean[pos] = arithmMean[pos] / (range1 - range0);
					}
				}
				Array.Copy(classStarts, lastClassStarts, classStarts.Length);
			}
			
	        if (values[firstReal + (values.Length - firstReal) / 4] > 0)
	        {
				while (!logDone)
				{
				    logDone = true;
	
			    	for (pos = 0; pos < classBounds.Length - 1 ; pos++)
					{
						float vm1 = (float)Math.Sqrt(logMean[pos] * logMean[pos + 1]);
						logClassStarts[pos] = Array.BinarySearch(values, firstReal, values.Length - firstReal, vm1);
						if (logClassStarts[pos] < 0)
							logClassStarts[pos] = ~logClassStarts[pos];
						
						// Boundaries are moved off non-positive values, so logarithmic classes
						// begin at positive values.
						if (logClassStarts[pos] < values.Length && values[logClassStarts[pos]] <= 0)
							logClassStarts[pos]++;
						
						if (logClassStarts[pos] != lastLogClassStarts[pos])
							logDone = false;
				    }
		            
				    for (pos = 0; pos < classBounds.Length; pos++)
					{
				        int classStart = pos == 0 ? firstReal : logClassStarts[pos - 1];
				        int classFinish = pos == (classBounds.Length-1) ? values.Length : logClassStarts[pos];

						// Only positive values from iter onward enter the geometric mean. Each
						// value contributes its classSize2-th root, so the product is the
						// geometric mean when every counted value is positive.
						int classSize2 = classFinish - Math.Max(classStart, iter);
						
				        if (classSize2 != 0)
				        {
				        	logMean[pos] = 1.0;
				            for (int i = Math.Max(classStart, iter); i < classFinish; i++)
							{
				            	if (values[i] > 0)
					            	logMean[pos] = logMean[pos] * Math.Pow((float)values[i], 1.0 / classSize2);
							}
				            // A mean below the smallest positive value is raised to it.
				            if (logMean[pos] < pm1)
				                logMean[pos] = pm1;
				        }
					}
				    Array.Copy(logClassStarts, lastLogClassStarts, logClassStarts.Length);
				}
	        }

		    bool useArithmeticBounds = true;
		    if (values[firstReal + (values.Length - firstReal) / 4] > 0)
		    {
		    	// Ideal class size for an equal count. Each run's error is the sum of squared
		    	// differences between its class sizes and this value. The logarithmic bounds are
		    	// used only when their error is strictly lower. Example: 100 real values in four
		    	// classes give an ideal size of 25.
		    	float term = ((float)values.Length - (float)firstReal) / classBounds.Length;
		    	
		    	float aritm = 0;
		    	float logar = 0;
		    	for (pos = 0; pos < classBounds.Length; pos++)
		    	{
		    		int aritmrange0 = pos == 0 ? firstReal : classStarts[pos - 1];
		        	int aritmrange1 = pos == (classBounds.Length-1) ? values.Length : classStarts[pos];
		        	float aritmterm2 = (float)(aritmrange1 - aritmrange0 - term); // Differenz zu SOLL
		        	aritm = (float)(aritm + (float)(Math.Pow(aritmterm2,2.0)));
		    		
		    		int logarrange0 = pos == 0 ? firstReal : logClassStarts[pos - 1];
		        	int logarrange1 = pos == (classBounds.Length-1) ? values.Length : logClassStarts[pos];
		        	float logarterm2 = (float)(logarrange1 - logarrange0 - term); // Differenz zu SOLL
		        	logar = (float)(logar + (float)(Math.Pow(logarterm2,2.0)));
		    	}
		    	
		    	if (aritm > logar)
		    	{
		    		useArithmeticBounds = false;
		    	}
		    }
			int bar;
			// Both branches turn boundary indices into bounds the same way: at either end the
			// extreme value is used, otherwise a NiceBound between the neighbouring sorted values.
			if (useArithmeticBounds)
			{
				for (bar = 0; bar < classBounds.Length-1; bar++)
				{
					decimal nicebound;
					if (classStarts[bar] == firstReal)
					{
						nicebound = Tools.SafeDecimalCast(values[firstReal]);
					}
					else if (classStarts[bar] == values.Length)
					{
						nicebound = Tools.SafeDecimalCast(values[values.Length - 1]);
					}
					else
					{
						nicebound = Column.NiceBound(Tools.SafeDecimalCast(values[classStarts[bar] - 1]), Tools.SafeDecimalCast(values[classStarts[bar]]), classBounds[bar].InclusionMode);
					}
					
					classBounds[bar].UpperBound = classBounds[bar + 1].LowerBound = nicebound;
				}
			}
	        else
	        {
				for (bar = 0; bar < classBounds.Length-1; bar++)
				{
					decimal nicebound;
					if (logClassStarts[bar] == firstReal)
					{
						nicebound = Tools.SafeDecimalCast(values[firstReal]);
					}
					else if (logClassStarts[bar] == values.Length)
					{
						nicebound = Tools.SafeDecimalCast(values[values.Length - 1]);
					}
					else
					{
						nicebound = Column.NiceBound(Tools.SafeDecimalCast(values[logClassStarts[bar] - 1]), Tools.SafeDecimalCast(values[logClassStarts[bar]]), classBounds[bar].InclusionMode);
					}
					
					classBounds[bar].UpperBound = classBounds[bar + 1].LowerBound = nicebound;
				}
	        }
			classBounds[classBounds.Length-1].UpperBound = Tools.SafeDecimalCast(max);
		}
		
		/// <summary>
		/// Subscribes to layer and map-layer changes that affect cell values, to this renderer's
		/// own data changes and the layer's column list, and to name changes that feed the legend.
		/// HandleDataChanged moves the column-specific subscriptions when the column changes.
		/// </summary>
		private void RegisterEvents()
		{
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.CentroidChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
			
			EventHub.Register(new EventHub.Listener(HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(new EventHub.Listener(HandleDataChanged), _layer, EventHub.EventType.ColumnsChanged);
			
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
		}
		
		private void DeregisterEvents()
		{
			// Removes every subscription held for this renderer in one call.
			EventHub.DeregisterAllForListener(this);
		}
		
		/// <summary>
		/// SetParameter fires RendererDataChanged before and after it replaces the data. The pre
		/// event unsubscribes from the old column and the post event subscribes to the new one, so
		/// the per-column listeners follow ColumnID. ColumnsChanged is acted on only when its
		/// arguments list this renderer's column.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (type == EventHub.EventType.ColumnsChanged)
			{
				if (args == null || Array.IndexOf(args, _data.ColumnID) < 0)
					return;
			}
			
			if (!postEvent)
			{
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Deregister(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			}
			else
			{
				EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			}
			// Either way, the cached grid is dropped and a redraw is requested.
			HandleEvents(ta, sender, type, postEvent, null);
		}
		
		/// <summary>
		/// Invalidates the cache in response to data events. If this is not the visible, active
		/// renderer of a live map layer, the grid is simply dropped, and CacheGrid rebuilds it on
		/// next use. A DataChanged event with an object range marks only those objects' cells; any
		/// other event drops the whole grid.
		/// </summary>
		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
			{
				UncacheGrid();
				return;
			}
			
			if (type == EventHub.EventType.DataChanged && args != null && args.Length > 0 && args[0] is EventHub.ObjectRange)
			{
				EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
				ThreadSync.Enter(this);
				try
				{
					foreach (int unsortedIndex in range.UnsortedIndices(_layer))
					{
						UncacheGrid(unsortedIndex);
					}
				}
				finally
				{
					ThreadSync.Exit(this);
				}
			}
			else
			{
				UncacheGrid();
			}
			
			RedrawOnEvent(args);
		}
		
		/// <summary>
		/// Requests a redraw of the whole map layer through an infinite rectangle, whatever the
		/// event arguments are.
		/// </summary>
		public void RedrawOnEvent(object[] args)
		{
			_mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, 
			                                       float.PositiveInfinity, 
			                                       float.PositiveInfinity, 
			                                       float.NegativeInfinity), 
			                             false);
		}

		public void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// Replaces settings inside a write transaction. The pre and post RendererDataChanged
		/// events bracket the change, so subscribers, including this renderer's own
		/// HandleDataChanged, see the old and the new state. The old data is saved for undo. The
		/// grid is dropped only when the column, size, smooth radius or projection mode change.
		/// </summary>
		public void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
					{
						GridRendererData data = (GridRendererData)parameters[0];
						ta.SaveObjectMemento(this);
						if (data.ColumnID != _data.ColumnID || 
						    data.GridSize != _data.GridSize || 
						    data.SmoothRadius != _data.SmoothRadius || 
						    data.GridProjectionMode != _data.GridProjectionMode)
						{
							UncacheGrid();
						}
						// The copy keeps the caller's object from sharing state with the renderer.
						_data = data.DeepClone();
						// Brushes and captions are cut or padded to the category count, so index
						// lookups in Draw and the legend stay in range. New brushes are defaults
						// and new captions are empty. Example: three brushes and five categories
						// gain two default brushes.
						if (_data.Brushes.Length != _data.Categories.Length)
						{
							BrushDescription[] brushes = new BrushDescription[_data.Categories.Length];
							Array.Copy(_data.Brushes, brushes, Math.Min(_data.Brushes.Length, brushes.Length));
							for (int i = _data.Brushes.Length; i < brushes.Length; i++)
							{
								brushes[i] = BrushDescription.CreateDefault();
							}
							_data.Brushes = brushes;
						}
						if (_data.CategoryCaptions.Length != _data.Categories.Length)
						{
							string[] captions = new string[_data.Categories.Length];
							Array.Copy(_data.CategoryCaptions, captions, Math.Min(_data.CategoryCaptions.Length, captions.Length));
							for (int i = _data.CategoryCaptions.Length; i < captions.Length; i++)
							{
								captions[i] = "";
							}
							_data.CategoryCaptions = captions;
						}
						if (_data.AdjustLegendAutomatically)
						{
							UpdateLegendAutoText();
						}
						// Captions are shown on one line, so newlines become spaces.
						for (int i = 0; i < _data.CategoryCaptions.Length; i++)
						{
							if (_data.CategoryCaptions[i].IndexOf('\n')>=0)
								_data.CategoryCaptions[i] = _data.CategoryCaptions[i].Replace('\n', ' ');
						}
						break;
					}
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
		/// Type code that SaveTo writes first.
		/// </summary>
		public ushort Type
		{
			get
			{
				return 9;
			}
		}
		
		public IMapLayer MapLayer
		{
			get
			{
				return _mapLayer;
			}
		}

		public ILayer ReferencedLayer
		{
			get
			{
				return null;
			}
		}
		#endregion
		
		#region Undo
		/// <summary>
		/// Undo snapshot holding a deep clone of the settings; the cached grid is not part of it.
		/// </summary>
		public IMemento CreateMemento()
		{
			Memento m = new Memento();
			m.Data = _data.DeepClone();
			return m;
		}

		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}
		
		/// <summary>
		/// Puts the memento's data object in place directly. The grid is dropped only when a
		/// setting that shapes it differs.
		/// </summary>
		public void RestoreState(IMemento memento)
		{
			GridRendererData data = ((Memento)memento).Data;
			if (data.GridProjectionMode != _data.GridProjectionMode ||
			    data.GridSize != _data.GridSize ||
			    data.SmoothRadius != _data.SmoothRadius ||
			    data.ColumnID != _data.ColumnID)
				UncacheGrid();
			_data = data;
		}
		
		#endregion
		
		#region Import

		public long GetBaseOffset(int blockCode)
		{
			// Not Supported
			throw new NotSupportedException();									
		}

		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
		}

		#endregion
		
		#region Export and Copy

		public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
		{
			exportHints = null;
		}

		public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		public void DuplicateBlocks(IBackendRenderer copiedRenderer, System.Collections.Generic.IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		#endregion

		#region Grid Caching

		/// <summary>
		/// Builds the grid on demand and stores it in the cache fields. A cache built for the map's
		/// current projection is reused as is. A non-positive grid size yields empty arrays with
		/// zero origin and step.
		/// </summary>
		private void CacheGrid()
		{
            ((ILayoutElement)_mapLayer.Map).Owner.ReadLock();
            _layer.ReadLock();
			
			ThreadSync.Enter(this);
			try
			{
				if (_cachedProjection != null && _cachedGrid != null && _cachedUnsmoothedGrid != null && _cachedProjection.Equals(_mapLayer.Map.Projection))
				{
					return;
				}				

				_cachedProjection = _mapLayer.Map.Projection;
				
				if (_data.GridSize.Width <= 0 || _data.GridSize.Height <= 0)
				{
					_cachedGrid = new float[0,0];
					_cachedUnsmoothedGrid = new float[0,0];
					_origin.X = 0;
					_origin.Y = 0;
					_stepSize.Width = 0;
					_stepSize.Height = 0;
					_cachedProjBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
					_gridMaxValue = 0;
				}
				else
				{
					GridStatus gridStatus = new GridStatus();
					gridStatus.Size = _data.GridSize;
					gridStatus.SmoothRadius = _data.SmoothRadius;
					gridStatus.ProjectionMode = _data.GridProjectionMode;
					gridStatus.ColumnID = _data.ColumnID;
					
					CalculateGrid(gridStatus);
					
					_cachedGrid = gridStatus.Grid;
					_cachedUnsmoothedGrid = gridStatus.UnsmoothedGrid;
					_origin = gridStatus.Origin;
					_stepSize = gridStatus.StepSize;
					_cachedProjBox = gridStatus.ProjectedBox;
					// Height scaling uses the larger magnitude of the two extremes. Example: min
					// -8 and max 5 give 8.
					_gridMaxValue = Math.Max(gridStatus.Maximum, -gridStatus.Minimum);
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Parameters and results of one grid calculation. It lets partitioning compute a grid
		/// without touching the renderer's cache.
		/// </summary>
		private class GridStatus
		{
			public Size Size;
			public int ColumnID;
			public GridProjectionMode ProjectionMode;
			public float SmoothRadius;
			public float[,] UnsmoothedGrid;
			public float[,] Grid;
			public bool HasEmptyCells;
			public PointF Origin = new PointF();
			public SizeF StepSize = new SizeF();
			public float Minimum = float.PositiveInfinity;
			public float Maximum = float.NegativeInfinity;
			public RectF ProjectedBox = new RectF();
			
			public bool SameParamsAs(GridStatus other)
			{
				if (other == null)
					return false;
				return other.Size == Size && 
					other.ColumnID == ColumnID && 
					other.ProjectionMode == ProjectionMode &&
					other.SmoothRadius == SmoothRadius;
			}
			
			/// <summary>
			/// The array fields are reference assignments, so the copy shares its grids with other.
			/// </summary>
			public void CloneFrom(GridStatus other)
			{
				if (other == null)
					return;
				Size = other.Size;
				ColumnID = other.ColumnID;
				ProjectionMode = other.ProjectionMode;
				SmoothRadius = other.SmoothRadius;
				
				UnsmoothedGrid = other.UnsmoothedGrid;
				Grid = other.Grid;
				Origin = other.Origin;
				StepSize = other.StepSize;
				Minimum = other.Minimum;
				Maximum = other.Maximum;
				ProjectedBox = other.ProjectedBox;
				HasEmptyCells = other.HasEmptyCells;
			}
		}
		
		/// <summary>
		/// Computes a full grid for gridStatus's parameters. It finds the projected data extent,
		/// sizes cells to fit GridSize over it and adds a margin of borderSize cells on every side.
		/// It then fills cell values with the selected mode and, unless the mode is CircleBuffer,
		/// applies a separable Gaussian smoothing. Min, max and empty cells are recorded over the
		/// core area.
		/// </summary>
		private void CalculateGrid(GridStatus gridStatus)
		{
            _layer.ReadLock();
			// Margin width in cells, a per-mille share of the grid diagonal. Example: a 30 by 40
			// grid (diagonal 50) with SmoothRadius 100 gives round(5) = 5 cells, so the array is
			// 40 by 50.
			int borderSize = (int)System.Math.Round(System.Math.Sqrt(gridStatus.Size.Width * gridStatus.Size.Width + 
				gridStatus.Size.Height * gridStatus.Size.Height) * gridStatus.SmoothRadius * 0.001);

			IProjection proj = _mapLayer.Map.Projection;
			if (!proj.Equals(_layer.DefaultProjection) ||
			    !_mapLayer.IsObjectVisible(-3))
			{
				gridStatus.ProjectedBox = new RectF(float.PositiveInfinity,
				                                    float.NegativeInfinity,
				                                    float.NegativeInfinity,
				                                    float.PositiveInfinity);

				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !_mapLayer.IsObjectVisible_Impl(i))
						continue;

					if (gridStatus.ProjectedBox.ContainsL(proj.Project(_layer.GetGeoObjectBox_Unsorted_Impl(i))))
						continue;

					IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(i);
					foreach (Point[] part in obj.GetCoords())
						foreach (Point p in part)
						{
							gridStatus.ProjectedBox = gridStatus.ProjectedBox.AddL(proj.Project(p));
						}
				}
			}
			else
			{
				gridStatus.ProjectedBox = _layer.ProjectedBoundingBox;
			}

			// Nothing is visible: the grid keeps its default zeros rather than NaN, and origin and
			// step are zero.
			if (gridStatus.ProjectedBox.Left > gridStatus.ProjectedBox.Right)
			{
				gridStatus.Origin = new PointF();
				gridStatus.StepSize = new SizeF();
				gridStatus.UnsmoothedGrid = new float[gridStatus.Size.Width + 2*borderSize, gridStatus.Size.Height + 2*borderSize];
				gridStatus.Grid = gridStatus.UnsmoothedGrid;
				gridStatus.Minimum = 0;
				gridStatus.Maximum = 0;
				gridStatus.HasEmptyCells = true;
				return;
			}

			
			gridStatus.Origin = new PointF(gridStatus.ProjectedBox.Left, gridStatus.ProjectedBox.Bottom);
			// The extent is padded by 0.001 before dividing, so the maximum coordinate falls
			// inside the last cell. Example: a width of 1000 over 10 cells gives a step of
			// 100.0001, and x = 1000 maps to cell 9.
			gridStatus.StepSize.Width = (gridStatus.ProjectedBox.AbsWidth + 0.001f) / gridStatus.Size.Width;
			gridStatus.StepSize.Height = (gridStatus.ProjectedBox.AbsHeight + 0.001f) / gridStatus.Size.Height;
			// Shifting the origin by the margin puts data cell 0 at index borderSize.
			gridStatus.Origin.X -= borderSize * gridStatus.StepSize.Width;
			gridStatus.Origin.Y -= borderSize * gridStatus.StepSize.Height;
			
			gridStatus.UnsmoothedGrid = new float[gridStatus.Size.Width + 2 * borderSize, gridStatus.Size.Height + 2 * borderSize];
			// NaN marks cells that no object reaches. Fill methods treat NaN as empty and
			// overwrite it instead of adding to it.
			for (int i = 0; i < gridStatus.Size.Width  + 2 * borderSize; i++)
			{
				for (int j = 0; j < gridStatus.Size.Height  + 2 * borderSize; j++)
				{
					gridStatus.UnsmoothedGrid[i, j] = float.NaN;
				}
			}
					
			// The fill region is the core area in cell indices, ordered left, top, right, bottom,
			// with top above bottom. CircleBuffer gets the whole array, since its circles also
			// reach into the margin.
			RECTANGLE changeRect = new RECTANGLE(borderSize, borderSize + gridStatus.Size.Height, borderSize + gridStatus.Size.Width, borderSize);
				
			switch (gridStatus.ProjectionMode)
			{
				case GridProjectionMode.ValueAtCenter:
					FillGrid_ValueAtCenter(_mapLayer.Map.Projection, changeRect, gridStatus);
					break;
				case GridProjectionMode.AddUpOverlapping:
					FillGrid_AddUpOverlapping(_mapLayer.Map.Projection, changeRect, gridStatus);
					break;
				case GridProjectionMode.ProportionalSum:
					FillGrid_ProportionalSum(_mapLayer.Map.Projection, changeRect, gridStatus);
					break;
				case GridProjectionMode.CircleBuffer:
					FillGrid_CircleBuffer(_mapLayer.Map.Projection, new RECTANGLE(0, gridStatus.Size.Height + 2 * borderSize, gridStatus.Size.Width + 2 * borderSize, 0), borderSize, gridStatus);
					break;
				case GridProjectionMode.TPS:
					FillGrid_ThinPlateSpline(_mapLayer.Map.Projection, changeRect, gridStatus);
					break;
			}

			// CircleBuffer already spreads values over borderSize cells, so it is not smoothed
			// again.
			if (borderSize > 0 && gridStatus.ProjectionMode != GridProjectionMode.CircleBuffer)
			{
				gridStatus.Grid = new float[gridStatus.Size.Width + 2*borderSize, gridStatus.Size.Height + 2*borderSize];
				for (int i = 0; i < gridStatus.Size.Width + 2*borderSize; i++)
				{
					for (int j = 0; j < gridStatus.Size.Height + 2*borderSize; j++)
					{
						gridStatus.Grid[i, j] = float.NaN;
					}
				}
				
				// Half of a Gaussian kernel with sigma = borderSize / 3. The normalizing sum
				// counts the centre once and every other weight twice. Example: borderSize 3 gives
				// raw weights 1, 0.607, 0.135 and 0.011, a sum of 2.506, and a centre weight of
				// about 0.40.
				float[] weight = new float[borderSize + 1];
				float sum = 0;
				
				for (int i = 0; i < weight.Length; i++)
				{
					double dx = i / ((float)borderSize / 3.0f);
					weight[i] = (float)System.Math.Exp(-0.5 * dx * dx);
					sum += weight[i];
				}
				sum = 2 * sum - weight[0];
				for (int i = 0; i < weight.Length; i++)
				{
					weight[i] = weight[i]/ sum;
				}
					
				// Horizontal pass: each non-empty cell scatters weighted copies of its value to
				// cells up to borderSize away in its row. The first contribution replaces NaN, so
				// empty cells near data gain values.
				for (int y = 0; y < gridStatus.Size.Height  + 2*borderSize; y++)
				{
					for (int x = 0; x < gridStatus.Size.Width  + 2*borderSize; x++)
					{
						if (float.IsNaN(gridStatus.UnsmoothedGrid[x,y]))
							continue;
						
						for (int lx = 0; lx <= borderSize; lx++)
						{
							float addedWeight = weight[lx] * gridStatus.UnsmoothedGrid[x,y];
							if (x - lx >= 0)
							{
								if (float.IsNaN(gridStatus.Grid[x - lx, y]))
									gridStatus.Grid[x - lx, y] = addedWeight;
								else
									gridStatus.Grid[x - lx, y] += addedWeight;
							}
							if (lx != 0 && x + lx < gridStatus.Size.Width + 2*borderSize)
							{
								if (float.IsNaN(gridStatus.Grid[x + lx, y]))
									gridStatus.Grid[x + lx, y] = addedWeight;
								else
									gridStatus.Grid[x + lx, y] += addedWeight;
							}
						}
						
					}
				}
				
				// Vertical pass over each column into a scratch list. This keeps smoothed values
				// from being read back into the sums of the same column.
				float[] list = new float[gridStatus.Size.Height + 2*borderSize];
				for (int x = 0; x < gridStatus.Size.Width + 2*borderSize; x++)
				{
					for (int y = 0; y < gridStatus.Size.Height  + 2*borderSize; y++)
					{
						list[y] = float.NaN;
					}
					
					for (int y = 0; y < gridStatus.Size.Height  + 2*borderSize; y++)
					{
						if (float.IsNaN(gridStatus.Grid[x,y]))
							continue;
						
						for (int ly = 0; ly <= borderSize; ly++)
						{
							float addedWeight = weight[ly] * gridStatus.Grid[x,y];
							if (y - ly >= 0)
							{
								if (float.IsNaN(list[y - ly]))
									list[y - ly] = addedWeight;
								else
									list[y - ly] += addedWeight;
							}
							if (ly != 0 && y + ly < gridStatus.Size.Height + 2*borderSize)
							{
								if (float.IsNaN(list[y + ly]))
									list[y + ly] = addedWeight;
								else
									list[y + ly] = list[y + ly] + addedWeight;
							}
						}
					}
					for (int y = 0; y < gridStatus.Size.Height + 2*borderSize; y++)
						gridStatus.Grid[x,y] = list[y];
				}
			}
			else
			{
				gridStatus.Grid = gridStatus.UnsmoothedGrid;
			}
			
			// Statistics cover only the core area; empty margin cells do not count as empty.
			for (int x = 0; x < gridStatus.Size.Width + 2 * borderSize; x++)
			{
				for (int y = 0; y < gridStatus.Size.Height + 2*borderSize; y++)
				{
					if (float.IsNaN(gridStatus.Grid[x, y]))
					{
						if (x < borderSize || x >= gridStatus.Size.Width + borderSize ||
							y < borderSize || y >= gridStatus.Size.Height + borderSize)
							continue;
						gridStatus.HasEmptyCells = true;
					}
					else
					{
						gridStatus.Maximum = System.Math.Max(gridStatus.Maximum, gridStatus.Grid[x, y]);
						gridStatus.Minimum = System.Math.Min(gridStatus.Minimum, gridStatus.Grid[x, y]);
					}
				}
			}
		}
		
		/// <summary>
		/// Recomputes the cells touched by objects lowerObjIndex to upperObjIndex - 1 in the cached
		/// grid instead of rebuilding it. If this renderer is not active, the cache is dropped.
		/// Without a valid cache there is nothing to update.
		/// </summary>
		public void UpdateGridCells(int lowerObjIndex, int upperObjIndex, bool committing)
		{
            ((ILayoutElement)_mapLayer.Map).Owner.ReadLock();
            _layer.ReadLock();
			
			ThreadSync.Enter(this);
			try
			{
				if (this != _mapLayer.ActiveRenderer)
				{
					UncacheGrid();
					return;
				}
				
				if (_cachedProjection == null || _cachedGrid == null || _cachedUnsmoothedGrid == null || !_cachedProjection.Equals(_mapLayer.Map.Projection))
					return;

				int borderSize = (int)System.Math.Round(System.Math.Sqrt(_data.GridSize.Width * _data.GridSize.Width + _data.GridSize.Height * _data.GridSize.Height) * _data.SmoothRadius * 0.001);

                RectF box = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				for (int i = lowerObjIndex; i < upperObjIndex; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i))
						continue;

                    BoundingBox b = _layer.GetGeoObjectBox_Unsorted_Impl(i);
					box = box.CombineL(_cachedProjection.Project(b));
				}
				
				RECTANGLE changeRect = new RECTANGLE();
				// Same cell-range conversion as in Draw, clamped to the array.
				changeRect.Left = (int)Math.Floor((box.Left - _origin.X) / _stepSize.Width);
				if (changeRect.Left < 0)
					changeRect.Left = 0;
				changeRect.Right = (int)Math.Ceiling((box.Right - _origin.X) / _stepSize.Width);
				if (changeRect.Right > _cachedUnsmoothedGrid.GetLength(0))
					changeRect.Right = _cachedUnsmoothedGrid.GetLength(0);
				changeRect.Top = (int)Math.Ceiling((box.Top - _origin.Y) / _stepSize.Height);
				if (changeRect.Top > _cachedUnsmoothedGrid.GetLength(1))
					changeRect.Top = _cachedUnsmoothedGrid.GetLength(1);
				changeRect.Bottom = (int)Math.Floor((box.Bottom - _origin.Y) / _stepSize.Height);
				if (changeRect.Bottom < 0)
					changeRect.Bottom = 0;

				// Fill modes add to existing values, so the cells must be reset to NaN first or
				// the objects would be counted twice.
				for (int i = changeRect.Left; i < changeRect.Right; i++)
				{
					for (int j = changeRect.Bottom; j < changeRect.Top; j++)
					{
						_cachedUnsmoothedGrid[i, j] = float.NaN;
					}
				}

				GridStatus gridStatus = new GridStatus();
				gridStatus.Origin = _origin;
				gridStatus.Size = _data.GridSize;
				gridStatus.StepSize = _stepSize;
				gridStatus.ColumnID = _data.ColumnID;
				gridStatus.ProjectedBox = box;
				gridStatus.ProjectionMode = _data.GridProjectionMode;
				gridStatus.SmoothRadius = _data.SmoothRadius;
				gridStatus.UnsmoothedGrid = _cachedUnsmoothedGrid;

				switch (gridStatus.ProjectionMode)
				{
					case GridProjectionMode.ValueAtCenter:
						FillGrid_ValueAtCenter(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.AddUpOverlapping:
						FillGrid_AddUpOverlapping(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.ProportionalSum:
						FillGrid_ProportionalSum(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.CircleBuffer:
						FillGrid_CircleBuffer(_mapLayer.Map.Projection, changeRect, borderSize, gridStatus);
						break;
					case GridProjectionMode.TPS:
						FillGrid_ThinPlateSpline(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
				}
				
				// Re-smoothing gathers over a full kernel of 2 * borderSize + 1 weights normalized
				// by their own sum, instead of the scatter form used in CalculateGrid. The region
				// grows by the kernel reach, so every cell whose sum includes a changed cell is
				// recomputed.
				if (borderSize > 0 && _data.GridProjectionMode != GridProjectionMode.CircleBuffer)
				{
					RECTANGLE smoothedRect = changeRect;
					smoothedRect.Left -= borderSize;
					if (smoothedRect.Left < 0)
						smoothedRect.Left = 0;
					smoothedRect.Right += borderSize + 1;
					if (smoothedRect.Right > _cachedGrid.GetLength(0))
						smoothedRect.Right = _cachedGrid.GetLength(0);
					smoothedRect.Top += borderSize + 1;
					if (smoothedRect.Top > _cachedGrid.GetLength(1))
						smoothedRect.Top = _cachedGrid.GetLength(1);
					smoothedRect.Bottom -= borderSize;
					if (smoothedRect.Bottom < 0)
						smoothedRect.Bottom = 0;
					
					int weightLen = 2 * borderSize + 1;
					float[] weight = new float[weightLen];
					float sum = 0;
					for (int i = 0; i < weightLen; i++)
					{
						// Centre index weightLen / 2 maps to dx 0. Example: borderSize 2 gives
						// five weights at dx -3, -1.5, 0, 1.5 and 3.
						double dx = (i - weightLen / 2) / ((float)borderSize / 3.0f);
						weight[i] = (float)System.Math.Exp(-0.5 * dx * dx);
						sum += weight[i];
					}
					for (int i = 0; i < weightLen; i++)
					{
						weight[i] = weight[i]/ sum;
					}
					
					for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
					{
						for (int x = smoothedRect.Left; x < smoothedRect.Right; x++)
						{
							// Horizontal gather from the unsmoothed grid. A cell with no non-empty
							// neighbour becomes NaN.
							_cachedGrid[x,y] = 0;
							
							bool empty = true;
							for (int lx = -borderSize; lx <= borderSize; lx++)
							{
								// Neighbours beyond the array edge are left out and the weights
								// are not renormalized. Cells near edges or gaps therefore get
								// smaller sums than a full neighbourhood would give.
								if (x + lx < 0 || x + lx >= _data.GridSize.Width + 2 * borderSize || 
									float.IsNaN(_cachedUnsmoothedGrid[x + lx, y]))
									continue;
								{
									empty = false;
									_cachedGrid[x, y] += _cachedUnsmoothedGrid[x + lx, y] * weight[lx + borderSize];
								}
							}
							if (empty)
								_cachedGrid[x,y] = float.NaN;
						}
					}
					
					_gridMaxValue = 0;
					// Vertical gather into a scratch list for each column before writing back.
					// Values written in this column are therefore not read again in the same pass.
					float[] list = new float[_data.GridSize.Height + 2 * borderSize];
					for (int x = smoothedRect.Left; x < smoothedRect.Right; x++)
					{
						for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
						{
							list[y] = 0.0f;
							bool empty = true;
							for (int ly = -borderSize; ly <= borderSize; ly++)
							{
								if (y + ly >= 0 && y + ly < _data.GridSize.Height + 2 * borderSize && !float.IsNaN(_cachedGrid[x, y + ly]))
								{
									empty = false;
									list[y] += _cachedGrid[x, y + ly] * weight[ly + borderSize];
								}
							}
							if (empty)
								list[y] = float.NaN;
						}
						for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
							_cachedGrid[x,y] = list[y];
					}
				}
				
				// The height scale is the largest absolute value in the core area, margin
				// excluded.
				_gridMaxValue = 0;
				for (int x = borderSize; x < _data.GridSize.Width + borderSize; x++)
				{
					for (int y = borderSize; y < _data.GridSize.Height + borderSize; y++)
					{
						if (!float.IsNaN(_cachedGrid[x,y]))
							_gridMaxValue = System.Math.Max(_gridMaxValue, System.Math.Abs(_cachedGrid[x,y]));
					}
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type ValueAtCenter.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_ValueAtCenter(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Gives each empty cell whose centre lies inside a polygon that polygon's value,
			// scanning objects stored from offset in the given block. Objects come in storage
			// order. Entries with a negative object index are skipped without counting toward
			// count.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;
			
			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			// Box spanned by the centres of the cells in changeRect. An object that misses it
			// cannot contain any of those centres.
			RectF root = new RectF(
				gridStatus.Origin.X + (changeRect.Left + 0.5f) * gridStatus.StepSize.Width, 
    		    gridStatus.Origin.Y + (changeRect.Top - 0.5f) * gridStatus.StepSize.Height, 
				gridStatus.Origin.X + (changeRect.Right - 0.5f) * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + (changeRect.Bottom + 0.5f) * gridStatus.StepSize.Height);
			for (int i = 0; i < count; i++)
			{
				// Each header gives the object's size, so offset moves to the next header whether
				// or not this object is used.
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					i--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF objBox = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!objBox.IntersectsL(root))
					continue;
				// Objects that extend less than 0.5 projected units past their rounded left or
				// bottom edge are skipped.
				if (objBox.Right - System.Math.Round(objBox.Left) < 0.5)
					continue;
				if (objBox.Top - System.Math.Round(objBox.Bottom) < 0.5)
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				
				PointF[][] polys = new PointF[obj.PartCount][];
				RectF[] objectBoxes = new RectF[obj.PartCount];
				objBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				for (int j = 0; j < obj.PartCount; j++)
				{
					polys[j] = projection.Project(obj.GetCoords(j), (PointF[])null);
	                objectBoxes[j] = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
					for (int k = 0; k < polys[j].Length; k++)
						objectBoxes[j] = objectBoxes[j].AddL(polys[j][k]);
					objBox = objBox.CombineL(objectBoxes[j]);
				}

				float value = (float) column.GetValueAsDecimal(objectIndex);
				
				// Rounding selects the cells whose centres can fall inside the object box. top
				// holds the lower row index and bottom the upper one, so rows run from top to
				// bottom - 1.
				int left = (int)System.Math.Round((objBox.Left - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (left < changeRect.Left)
					left = changeRect.Left;
				int right = (int)System.Math.Round((objBox.Right - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (right > changeRect.Right)
					right = changeRect.Right;
				int top = (int)System.Math.Round((objBox.Bottom - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (top < changeRect.Bottom)
					top = changeRect.Bottom;
				int bottom = (int)System.Math.Round((objBox.Top - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (bottom > changeRect.Top)
					bottom = changeRect.Top;
				for (int yv = top; yv < bottom; yv++)
				{
					for (int xv = left; xv < right; xv++)
					{
						// A run is tested only when its starting cell is empty, so an object
						// processed earlier keeps the cells it filled.
						if (!float.IsNaN(gridStatus.UnsmoothedGrid[xv,yv]))
							continue;
						
						PointF cen = new PointF(gridStatus.Origin.X + (xv + 0.5f) * gridStatus.StepSize.Width, gridStatus.Origin.Y + (yv + 0.5f) * gridStatus.StepSize.Height);
						
						// Applies the even-odd rule across all parts: each part containing the
						// centre toggles odd, so a centre inside a hole ends up outside. xPos
						// collects the nearest x to the right, from parts beside the centre on the
						// same row and from the xp each PointInPolygon call returns.
						bool odd = false;
						float xPos = float.PositiveInfinity;
            			for (int j = 0; j < polys.Length; j++)
            			{
							if (!objectBoxes[j].ContainsL(cen))
							{
								if (
									objectBoxes[j].Top >= cen.Y &&
								    objectBoxes[j].Bottom <= cen.Y &&
								    objectBoxes[j].Left >= cen.X
								    )
									xPos = Math.Min(xPos, objectBoxes[j].Left);
								continue;
							}
			                float xp;
            				if (GeometryTools.PointInPolygon(cen, polys[j], out xp))
                				odd = !odd;
                			xPos = Math.Min(xPos, xp);
						}
            			
            			// Cells from xv up to the column of xPos share this centre's result, so
            			// they are filled together and the scan jumps past them. A run is at least
            			// one cell long and stops at right. Example: xv 4 with xPos in column 9
            			// fills cells 4 to 8 when inside.
            			int maxX = (int) Math.Max(xv + 1, Math.Min(Math.Round((xPos - gridStatus.Origin.X) / gridStatus.StepSize.Width), right));
						
						if (odd)
						{
							for (int xv2 = xv; xv2 < maxX; xv2++)
							{
								gridStatus.UnsmoothedGrid[xv2, yv] = value;
							}
						}
            			xv = maxX - 1;
					}
				}
			}
		}
		
		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type ValueAtCenter.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_ValueAtCenter(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus)
		{
			// Only polygon layers have an inside to test.
			if (_layer.Type != LayerType.Polygon)
				return;

			RectF root = new RectF(
				gridStatus.Origin.X + (changeRect.Left + 0.5f) * gridStatus.StepSize.Width, 
    		    gridStatus.Origin.Y + (changeRect.Top - 0.5f) * gridStatus.StepSize.Height, 
				gridStatus.Origin.X + (changeRect.Right - 0.5f) * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + (changeRect.Bottom + 0.5f) * gridStatus.StepSize.Height);
			
			// With tiling, the tile count is an int right after the index block header, and the
			// tile descriptions follow it. Only tiles whose projected box meets the box of cell
			// centres are scanned. Without tiling, all objects are scanned from the start of the
			// geodata block.
			if (_layer.UseTiles_Impl)
			{
				Project proj = (Project)_layer.Project;
				int tileCount = proj.ReadInt(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
				RGX_TileDescription rgx_tileDesc = new RGX_TileDescription();
				for (int i = 0; i < tileCount; i++)
				{
					proj.ReadTo(
						_layer.GeoIndexBlockOffset, 
						sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), 
						&rgx_tileDesc, 
						sizeof(RGX_TileDescription), 
						_layer.Key);
					
					RectF rgx_box = projection.Project(rgx_tileDesc.BoundingBox.ToBoundingBox());
					if (!rgx_box.IntersectsL(root))
						continue;

					FillGrid_ValueAtCenter(
						projection,
						changeRect, 
						gridStatus, 
						_layer.GeodataBlockOffset,
						sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset,
						rgx_tileDesc.ObjectCount);
				}
			}
			else
			{
				FillGrid_ValueAtCenter(
					projection, 
					changeRect, 
					gridStatus, 
					_layer.GeodataBlockOffset,
					(long)sizeof(RGX_BlockHeader),
					(int)_layer.LogicalObjectCount_Impl);
			}
			System.GC.Collect();
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type AddUpOverlapping.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_AddUpOverlappingLines(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Adds a line object's full value to every cell that holds at least one of its
			// projected vertices. A cell is counted once per object, however many vertices it
			// holds. A cell that a segment crosses without a vertex inside gets nothing.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;

			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			RectF root = new RectF(
				gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			for (int i = 0; i < count; i++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					i--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF objBox = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!objBox.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);

				PointF[][] polys = new PointF[obj.PartCount][];
				objBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				for (int j = 0; j < obj.PartCount; j++)
				{
					polys[j] = projection.Project(obj.GetCoords(j), (PointF[])null);
					for (int k = 0; k < polys[j].Length; k++)
						objBox = objBox.AddL(polys[j][k]);
				}
				
				// Cell range of the object's box, using floor and ceiling so partly covered cells
				// are included. top is the lower row index.
				int left = (int)System.Math.Floor((objBox.Left - gridStatus.Origin.X) / gridStatus.StepSize.Width); 
				if (left < changeRect.Left)
					left = changeRect.Left;
				int right = (int)System.Math.Ceiling((objBox.Right - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (right > changeRect.Right)
					right = changeRect.Right;
				int top = (int)System.Math.Floor((objBox.Bottom - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (top < changeRect.Bottom)
					top = changeRect.Bottom;
				int bottom = (int)System.Math.Ceiling((objBox.Top - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (bottom > changeRect.Top)
					bottom = changeRect.Top;

				float val = (float) column.GetValueAsDecimal(objectIndex);

				// Here y walks columns and x walks rows; the grid is indexed [column, row] as
				// elsewhere.
				for (int y = left; y < right; y++)
				{
					for (int x = top; x < bottom; x++)
					{
						float left2 = gridStatus.Origin.X + y * gridStatus.StepSize.Width;
						float bottom2 = gridStatus.Origin.Y + x * gridStatus.StepSize.Height;
						float right2 = gridStatus.Origin.X + (y+1) * gridStatus.StepSize.Width;
						float top2 = gridStatus.Origin.Y + (x+1) * gridStatus.StepSize.Height;

						bool found = false;
						for (int part = 0; part < polys.Length; part++)
						{
							for (int pt = 0; pt < polys[part].Length; pt++)
							{
								if (polys[part][pt].X >= left2 && polys[part][pt].X < right2 && 
									polys[part][pt].Y >= bottom2 && polys[part][pt].Y < top2)
								{
									found = true;
									break;
								}
							}
							if (found)
								break;
						}
						if (!found)
							continue;
						
						if (float.IsNaN(gridStatus.UnsmoothedGrid[y, x]))
							gridStatus.UnsmoothedGrid[y, x] = val;
						else
							gridStatus.UnsmoothedGrid[y, x] += val;
					}
				}
			}
		}
		
		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type AddUpOverlapping.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_AddUpOverlappingPoints(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Adds the value to the cell of each point in the first part. Several points of one
			// object in the same cell add the value several times.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;

			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			RectF root = new RectF(
				gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			for (int i = 0; i < count; i++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					i--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF objBox = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!objBox.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				float val = (float) column.GetValueAsDecimal(objectIndex);

				foreach (Point p in obj.GetCoords(0))
				{
					PointF pp = projection.Project(p);
					// Truncation toward zero turns the projected offset into a cell index.
					int y = (int)((pp.X - gridStatus.Origin.X) / gridStatus.StepSize.Width);
					if (y < changeRect.Left || y >= changeRect.Right)
						continue;
					int x = (int)((pp.Y - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
					if (x < changeRect.Bottom || x >= changeRect.Top)
						continue;
					
					if (float.IsNaN(gridStatus.UnsmoothedGrid[y, x]))
						gridStatus.UnsmoothedGrid[y, x] = val;
					else
						gridStatus.UnsmoothedGrid[y, x] += val;
				}
			}
		}
		
		/// <summary>
		/// Handles only line and point layers; other layer types leave the grid unchanged. Tile
		/// handling matches FillGrid_ValueAtCenter.
		/// </summary>
		private unsafe void FillGrid_AddUpOverlapping(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus)
		{
			if (_layer.Type != LayerType.Line && _layer.Type != LayerType.Point)
				return;

			RectF root = new RectF(
				gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			if (_layer.UseTiles_Impl)
			{
				Project proj = (Project)_layer.Project;
				int tileCount = proj.ReadInt(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
				RGX_TileDescription rgx_tileDesc = new RGX_TileDescription();
				for (int i = 0; i < tileCount; i++)
				{
					proj.ReadTo(
						_layer.GeoIndexBlockOffset, 
						sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), 
						&rgx_tileDesc, 
						sizeof(RGX_TileDescription), 
						_layer.Key);
					
					RectF rgx_box = projection.Project(rgx_tileDesc.BoundingBox.ToBoundingBox());
					if (!rgx_box.IntersectsL(root))
						continue;
				
					LayerType mt = _layer.Type;
					switch (mt)
					{
						case LayerType.Line:
						FillGrid_AddUpOverlappingLines(
							projection, 
							changeRect, 
							gridStatus, 
							_layer.GeodataBlockOffset, 
							sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset, 
							rgx_tileDesc.ObjectCount);
					break;
						case LayerType.Point:
						FillGrid_AddUpOverlappingPoints(
							projection, 
							changeRect, 
							gridStatus, 
							_layer.GeodataBlockOffset, 
							sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset,
							rgx_tileDesc.ObjectCount);
					break;
					}
				}
			}
			else
			{
				LayerType mt = _layer.Type;
				switch (mt)
				{
					case LayerType.Line:
						FillGrid_AddUpOverlappingLines(projection, changeRect, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
						break;
					case LayerType.Point:
						FillGrid_AddUpOverlappingPoints(projection, changeRect, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
						break;
				}
			}
			System.GC.Collect();
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type ProportionalSum.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_ProportionalSumPolygons(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Spreads each polygon's value over cells in proportion to the share of its area
			// inside each cell. Cell totals therefore come close to the object values.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;
			
			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			RectF root = new RectF(gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			ClippedAreaHelper helper = new ClippedAreaHelper(true, null);
			// Area of one cell, used as the scale for the near-zero and near-full thresholds.
			double cellCorrection = gridStatus.StepSize.Width * gridStatus.StepSize.Height;
			for (int l = 0; l < count; l++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					l--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF root2 = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!root2.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				PointF[][] polys = new PointF[obj.PartCount][];
				RectF[] objectBoxes = new RectF[polys.Length];
				RectF objBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				for (int j = 0; j < obj.PartCount; j++)
				{
					polys[j] = projection.Project(obj.GetCoords(j), (PointF[])null);
	                objectBoxes[j] = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
					for (int k = 0; k < polys[j].Length; k++)
						objectBoxes[j] = objectBoxes[j].AddL(polys[j][k]);
					objBox = objBox.CombineL(objectBoxes[j]);
				}
				
				bool[] clockwise;
				// Total area of the object. The clockwise flags decide below which parts' clipped
				// areas are subtracted.
				double polyArea = GeometryTools.PolygonArea(polys, objectBoxes, out clockwise);
				
				int left = (int)System.Math.Floor((objBox.Left - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (left < changeRect.Left)
					left = changeRect.Left;
				int right = (int)System.Math.Ceiling((objBox.Right - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (right > changeRect.Right)
					right = changeRect.Right;
				int top = (int)System.Math.Ceiling((objBox.Top - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (top > changeRect.Top)
					top = changeRect.Top;
				int bottom = (int)System.Math.Floor((objBox.Bottom - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (bottom < changeRect.Bottom)
					bottom = changeRect.Bottom;
				float val = (float) column.GetValueAsDecimal(objectIndex);
				
				for (int i = left; i < right; i++)
				{
					for (int j = bottom; j < top; j++)
					{
						RectF cell = new RectF(gridStatus.Origin.X + i * gridStatus.StepSize.Width, gridStatus.Origin.Y + (j + 1) * gridStatus.StepSize.Height, 
							gridStatus.Origin.X + (i + 1) * gridStatus.StepSize.Width, gridStatus.Origin.Y + j * gridStatus.StepSize.Height);
						// An object wholly inside one cell gives that cell its full value without
						// clipping.
						if (cell.ContainsL(objBox))
						{
							if (float.IsNaN(gridStatus.UnsmoothedGrid[i, j]))
								gridStatus.UnsmoothedGrid[i, j] = val;
							else
								gridStatus.UnsmoothedGrid[i, j] += val;
							continue;
						}
						
						double clippedArea = 0;
						for (int k = 0; k < polys.Length; k++)
						{
							if (!objectBoxes[k].IntersectsL(cell))
								continue;
							// A part wholly inside the cell contributes its full area, negative
							// for clockwise parts.
							if (cell.ContainsL(objectBoxes[k]))
							{
								if (clockwise[k])
									clippedArea -= Math.Abs(GeometryTools.PolygonArea(polys[k]));
								else
									clippedArea += Math.Abs(GeometryTools.PolygonArea(polys[k]));
								continue;
							}
							// Otherwise the part is clipped to the cell, and the helper's Finish
							// result is taken as the clipped area.
							helper.Init(cell);
							for (int mm = 0; mm < polys[k].Length; mm++)
								helper.PushPoint(polys[k][mm]);
							if (clockwise[k])
								clippedArea -= helper.Finish();
							else
								clippedArea += helper.Finish();
						}
						
						// Shares below 0.01% of a cell are dropped, and shares above 99.99% snap
						// to the full cell. Example: a polygon of area 400 with value 100 and a
						// fully covered cell of area 100 adds 25.
						if (clippedArea <= 0.0001 * cellCorrection)
							continue;

						if (clippedArea >= 0.9999 * cellCorrection)
							clippedArea = cellCorrection;
						
						if (float.IsNaN(gridStatus.UnsmoothedGrid[i, j]))
							gridStatus.UnsmoothedGrid[i, j] = (float)(val * clippedArea / polyArea);
						else
							gridStatus.UnsmoothedGrid[i, j] += (float)(val * clippedArea / polyArea);
					}
				}
			}
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type ProportionalSum.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_ProportionalSumLines(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Spreads each line's value over cells in proportion to the length inside each cell.
			// Example: value 10 on a line of length 50, with 20 units inside a cell, adds 4.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;
			
			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			RectF root = new RectF(gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			ClippedAreaHelper helper = new ClippedAreaHelper(false, null);
			for (int l = 0; l < count; l++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					l--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF root2 = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!root2.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				PointF[][] polys = new PointF[obj.PartCount][];
				RectF[] objectBoxes = new RectF[polys.Length];
				RectF objBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				float lineLength = 0;
				for (int j = 0; j < obj.PartCount; j++)
				{
					polys[j] = projection.Project(obj.GetCoords(j), (PointF[])null);
	                objectBoxes[j] = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
					for (int k = 0; k < polys[j].Length; k++)
					{
						if (k > 0)
						{
							float dx = polys[j][k].X - polys[j][k-1].X;
							float dy = polys[j][k].Y - polys[j][k-1].Y;
							lineLength += (float) System.Math.Sqrt(dx * dx + dy * dy);
						}
						objectBoxes[j] = objectBoxes[j].AddL(polys[j][k]);
					}
					objBox = objBox.CombineL(objectBoxes[j]);
				}

				int left = (int)System.Math.Floor((objBox.Left - gridStatus.Origin.X) / gridStatus.StepSize.Width); 
				if (left < changeRect.Left)
					left = changeRect.Left;
				int right = (int)System.Math.Ceiling((objBox.Right - gridStatus.Origin.X) / gridStatus.StepSize.Width);
				if (right > changeRect.Right)
					right = changeRect.Right;
				int top = (int)System.Math.Ceiling((objBox.Top - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (top > changeRect.Top)
					top = changeRect.Top;
				int bottom = (int)System.Math.Floor((objBox.Bottom - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
				if (bottom < changeRect.Bottom)
					bottom = changeRect.Bottom;

				float val = (float) column.GetValueAsDecimal(objectIndex);
				
				for (int i = left; i < right; i++)
				{
					for (int j = bottom; j < top; j++)
					{
						RectF cell = new RectF(gridStatus.Origin.X + i * gridStatus.StepSize.Width, gridStatus.Origin.Y + (j + 1) * gridStatus.StepSize.Height, 
							gridStatus.Origin.X + (i + 1) * gridStatus.StepSize.Width, gridStatus.Origin.Y + j * gridStatus.StepSize.Height);
						if (cell.ContainsL(objBox))
						{
							if (float.IsNaN(gridStatus.UnsmoothedGrid[i, j]))
								gridStatus.UnsmoothedGrid[i, j] = val;
							else
								gridStatus.UnsmoothedGrid[i, j] += val;
							continue;
						}
						
						float clippedLength = 0;
						for (int k = 0; k < polys.Length; k++)
						{
							if (!objectBoxes[k].IntersectsL(cell))
								continue;
							if (cell.ContainsL(objectBoxes[k]))
							{
								for (int mm = 1; mm < polys[k].Length; mm++)
								{
									float dx = polys[k][mm].X - polys[k][mm-1].X;
									float dy = polys[k][mm].Y - polys[k][mm-1].Y;
									clippedLength += (float) System.Math.Sqrt(dx * dx + dy * dy);
								}
								continue;
							}
							helper.Init(cell);
							for (int mm = 0; mm < polys[k].Length; mm++)
								helper.PushPoint(polys[k][mm]);
							clippedLength += helper.Finish();
						}
						
						// A cell with zero clipped length is left unchanged, so its NaN stays.
						if (clippedLength == 0)
							continue;
						
						if (float.IsNaN(gridStatus.UnsmoothedGrid[i, j]))
							gridStatus.UnsmoothedGrid[i, j] = val * clippedLength / lineLength;
						else
							gridStatus.UnsmoothedGrid[i, j] += val * clippedLength / lineLength;
					}
				}
			}
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type ProportionalSum.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_ProportionalSumPoints(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Splits the value equally among the points of the first part; each share goes to the
			// cell the point falls in. Example: value 12 over three points adds 4 to each point's
			// cell.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;
			
			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			RectF root = new RectF(gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
				gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			for (int l = 0; l < count; l++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					l--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF root2 = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!root2.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				Point[] pts = obj.GetCoords(0);
				float val = (float) column.GetValueAsDecimal(objectIndex) / pts.Length;

				foreach (Point p in pts)
				{
					PointF pp = projection.Project(p);
					int xv = (int)((pp.X - gridStatus.Origin.X) / gridStatus.StepSize.Width);
					if (xv < changeRect.Left || xv >= changeRect.Right)
						continue;
					int yv = (int)((pp.Y - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
					if (yv < changeRect.Bottom || yv >= changeRect.Top)
						continue;
					
					if (float.IsNaN(gridStatus.UnsmoothedGrid[xv, yv]))
						gridStatus.UnsmoothedGrid[xv, yv] = val;
					else
						gridStatus.UnsmoothedGrid[xv, yv] += val;
				}
			}
		}
		
		
		/// <summary>
		/// Dispatches by layer type to the polygon, line or point variant; other layer types are
		/// ignored. Tile handling matches the other modes.
		/// </summary>
		private unsafe void FillGrid_ProportionalSum(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus)
		{
			if (_layer.Type != LayerType.Polygon && _layer.Type != LayerType.Line && _layer.Type != LayerType.Point)
				return;
			
			RectF root = new RectF(gridStatus.Origin.X + changeRect.Left * gridStatus.StepSize.Width,
			                              gridStatus.Origin.Y + changeRect.Top * gridStatus.StepSize.Height,
			                              gridStatus.Origin.X + changeRect.Right * gridStatus.StepSize.Width,
			                              gridStatus.Origin.Y + changeRect.Bottom * gridStatus.StepSize.Height);
			if (_layer.UseTiles_Impl)
			{
				Project proj = (Project)_layer.Project;
				int tileCount = proj.ReadInt(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
				RGX_TileDescription rgx_tileDesc = new RGX_TileDescription();
				for (int i = 0; i < tileCount; i++)
				{
					proj.ReadTo(
						_layer.GeoIndexBlockOffset, 
						sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), 
						&rgx_tileDesc, 
						sizeof(RGX_TileDescription), 
						_layer.Key);
					
					RectF rgx_box = projection.Project(rgx_tileDesc.BoundingBox.ToBoundingBox());
					if (!rgx_box.IntersectsL(root))
						continue;
				
					LayerType mt = _layer.Type;
					switch (mt)
					{
						case LayerType.Polygon:
						FillGrid_ProportionalSumPolygons(
							projection, 
							changeRect, 
							gridStatus, 
							_layer.GeodataBlockOffset, 
							sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset, 
							rgx_tileDesc.ObjectCount);
					break;
						case LayerType.Line:
						FillGrid_ProportionalSumLines(
							projection, 
							changeRect, 
							gridStatus, 
							_layer.GeodataBlockOffset, 
							sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset, 
							rgx_tileDesc.ObjectCount);
					break;
						case LayerType.Point:
						FillGrid_ProportionalSumPoints(
							projection, 
							changeRect, 
							gridStatus, 
							_layer.GeodataBlockOffset, 
							sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset,
							rgx_tileDesc.ObjectCount);
					break;
					}
				}
			}
			else
			{
				LayerType mt = _layer.Type;
				switch (mt)
				{
					case LayerType.Polygon:
						FillGrid_ProportionalSumPolygons(projection, changeRect, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
						break;
					case LayerType.Line:
						FillGrid_ProportionalSumLines(projection, changeRect, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
						break;
					case LayerType.Point:
						FillGrid_ProportionalSumPoints(projection, changeRect, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
						break;
				}
			}
			System.GC.Collect();
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type CircleBuffer.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_CircleBuffer(IProjection projection, RECTANGLE changeRect, int borderSize, GridStatus gridStatus, long blockAddress, long offset, int count)
		{
			// Adds each point's full value to every cell in changeRect whose centre lies within
			// borderSize cells of the point.
			Column column = (Column)(_layer.GetColumnByID(gridStatus.ColumnID));
			if (column == null)
				return;
			
			Project proj = (Project)_layer.Project;
			RGX_GeoObjectHeader rgx_geoHeader = new RGX_GeoObjectHeader();
			// The object filter box is widened by borderSize cells on each side. Points just
			// outside changeRect whose circles reach into it are therefore still used.
			RectF root = new RectF(gridStatus.Origin.X + (changeRect.Left - borderSize) * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + (changeRect.Top + borderSize) * gridStatus.StepSize.Height,
				gridStatus.Origin.X + (changeRect.Right + borderSize) * gridStatus.StepSize.Width,
				gridStatus.Origin.Y + (changeRect.Bottom - borderSize) * gridStatus.StepSize.Height);
			for (int l = 0; l < count; l++)
			{
				proj.ReadTo(blockAddress, offset, &rgx_geoHeader, sizeof(RGX_GeoObjectHeader), _layer.Key);
				offset += rgx_geoHeader.ObjectSize;
				
				int objectIndex = rgx_geoHeader.ObjectIndex;
				if (rgx_geoHeader.ObjectIndex < 0)
				{
					l--;
					continue;
				}
				if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(objectIndex)) 
					continue;
				
				RectF root2 = projection.Project(rgx_geoHeader.BoundingBox.ToBoundingBox());
				if (!root2.IntersectsL(root))
					continue;
				if (rgx_geoHeader.ChildCount == 0)
					continue;
				
				IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(objectIndex);
				if (obj.PartCount == 0)
					continue;
			
				float val = (float) column.GetValueAsDecimal(objectIndex);

				foreach (Point p in obj.GetCoords(0))
				{
					PointF pp = projection.Project(p);
					int xv = (int)((pp.X - gridStatus.Origin.X) / gridStatus.StepSize.Width); 
					int left = xv - borderSize;
					if (left < changeRect.Left)
						left = changeRect.Left;
					int right = xv + borderSize + 1;
					if (right > changeRect.Right)
						right = changeRect.Right;
					
					int yv = (int)((pp.Y - gridStatus.Origin.Y) / gridStatus.StepSize.Height);
					int top = yv + borderSize + 1;
					if (top > changeRect.Top)
						top = changeRect.Top;
					int bottom = yv - borderSize;
					if (bottom < changeRect.Bottom)
						bottom = changeRect.Bottom;
					
					// Converts the point to cell units so distances compare with borderSize
					// directly. Example: borderSize 2 and a point at (5.5, 5.5) include cell (7,
					// 5) at squared distance 4, but not cell (7, 6) at squared distance 5.
					pp.X = (pp.X - gridStatus.Origin.X)/ gridStatus.StepSize.Width;
					pp.Y = (pp.Y - gridStatus.Origin.Y)/ gridStatus.StepSize.Height;
					
					for (int i = left; i < right; i++)
					{
						for (int j = bottom; j < top; j++)
						{
							float distSq = (pp.X - i - 0.5f) * (pp.X - i - 0.5f) + (pp.Y - j - 0.5f) * (pp.Y - j - 0.5f);
							
							if (distSq <= borderSize * borderSize)
							{
								if (float.IsNaN(gridStatus.UnsmoothedGrid[i, j]))
									gridStatus.UnsmoothedGrid[i, j] = val;
								else
									gridStatus.UnsmoothedGrid[i, j] += val;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines the value to be written into a cell on the grid according to the type CircleBuffer.
		/// </summary>
		/// <param name="projection">The Projection for the map.</param>
		/// <param name="changeRect">The rectangle of grids to be calculated in the grid coordinate system.</param>
		/// <param name="gridStatus">A reference to an object containing all the necessary data about the grid.</param>
		private unsafe void FillGrid_CircleBuffer(IProjection projection, RECTANGLE changeRect, int borderSize, GridStatus gridStatus)
		{
			// Only point layers are used.
			if (_layer.Type != LayerType.Point)
				return;
				
			RectF root = new RectF(gridStatus.Origin.X + (changeRect.Left - borderSize) * gridStatus.StepSize.Width,
			                              gridStatus.Origin.Y + (changeRect.Top + borderSize) * gridStatus.StepSize.Height,
			                              gridStatus.Origin.X + (changeRect.Right + borderSize) * gridStatus.StepSize.Width,
			                              gridStatus.Origin.Y + (changeRect.Bottom - borderSize) * gridStatus.StepSize.Height);
			if (_layer.UseTiles_Impl)
			{
				Project proj = (Project)_layer.Project;
				int tileCount = proj.ReadInt(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader), _layer.Key);
				RGX_TileDescription rgx_tileDesc = new RGX_TileDescription();
				for (int i = 0; i < tileCount; i++)
				{
					proj.ReadTo(
						_layer.GeoIndexBlockOffset, 
						sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), 
						&rgx_tileDesc, 
						sizeof(RGX_TileDescription), 
						_layer.Key);
					
					RectF rgx_box = projection.Project(rgx_tileDesc.BoundingBox.ToBoundingBox());
					if (!rgx_box.IntersectsL(root))
						continue;
				
					FillGrid_CircleBuffer(
						projection, 
						changeRect, 
						borderSize, 
						gridStatus, 
						_layer.GeodataBlockOffset, 
						sizeof(RGX_BlockHeader) + rgx_tileDesc.Offset,
						rgx_tileDesc.ObjectCount);
				}
			}
			else
			{
				FillGrid_CircleBuffer(projection, changeRect, borderSize, gridStatus, _layer.GeodataBlockOffset, sizeof(RGX_BlockHeader), _layer.LogicalObjectCount_Impl);
			}
		}

		/// <summary>
		/// Fits a thin plate spline through the centroids of all visible objects with non-null
		/// values. The spline is evaluated at every cell centre of the array, margin included.
		/// changeRect is not used, so every update recomputes the whole grid.
		/// </summary>
		private void FillGrid_ThinPlateSpline(IProjection projection, RECTANGLE changeRect, GridStatus gridStatus)
		{
			if (_layer.Type != LayerType.Point)
				return;
				
			Column column = (Column)_layer.GetColumnByID(gridStatus.ColumnID);

			List<PointF> points = new List<PointF>();
			List<double> colValues = new List<double>();
			Dictionary<Point, bool> visited = new Dictionary<Point, bool>();
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				// Null values are only checked when a column exists.
				if (column != null && column.IsNullable_Impl && column.IsNull_Impl(i))
					continue;
				if (!_mapLayer.IsObjectVisible_Impl(i)) 
					continue;

				Point p = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
					
				// Objects that share a centroid are reduced to the first one, so each location
				// enters the spline once.
				if (visited.ContainsKey(p))
					continue;
					
				visited[p] = true;
				PointF pp = projection.Project(p);
				// Positions are converted to cell units, so the spline can be evaluated directly
				// at i + 0.5, j + 0.5.
				pp.X = (pp.X - gridStatus.Origin.X) / gridStatus.StepSize.Width;
				pp.Y = (pp.Y - gridStatus.Origin.Y) / gridStatus.StepSize.Height;
					
				points.Add(pp);
				// Without a column, every value is 0.
				colValues.Add(column == null ? 0 : Convert.ToDouble(column[i]));
			}
			PointF[] pointsArray = points.ToArray();
			double[] colValuesArray = colValues.ToArray();
			double[] factors = SplineHelper.CalcFactors(pointsArray, colValuesArray);

			for (int i = 0; i < gridStatus.UnsmoothedGrid.GetLength(0); i++)
			{
				for (int j = 0; j < gridStatus.UnsmoothedGrid.GetLength(1); j++)
				{
					PointF p = new PointF(i + 0.5f, j + 0.5f);
					double val = SplineHelper.CalcValue(p, pointsArray, factors);
					gridStatus.UnsmoothedGrid[i,j] = (float)val;
				}
			}
		}
		
		/// <summary>
		/// Marks one object's cells for recalculation instead of rebuilding the grid. Its cells in
		/// the unsmoothed grid, and those cells widened by borderSize in the smoothed grid, are set
		/// to negative infinity. DrawGridTile detects the mark and calls RecalcUpdatesInGrid. When
		/// both fields share one array, the wider mark also lands in the unsmoothed grid. Without a
		/// valid cache the whole grid is dropped.
		/// </summary>
		private void UncacheGrid(int unsortedIndex)
		{
            ((ILayoutElement)_mapLayer.Map).Owner.ReadLock();
            _layer.ReadLock();
			
			if (_cachedProjection == null || _cachedGrid == null || _cachedUnsmoothedGrid == null || !_cachedProjection.Equals(_mapLayer.Map.Projection))
			{
				UncacheGrid();
				return;
			}
			int borderSize = (int)System.Math.Round(System.Math.Sqrt(_data.GridSize.Width * _data.GridSize.Width + _data.GridSize.Height * _data.GridSize.Height) * _data.SmoothRadius * 0.001);

			BoundingBox geoBox = _layer.GetGeoObjectBox_Unsorted_Impl(unsortedIndex);
			RectF box = _cachedProjection.Project(geoBox);

			RECTANGLE changeRect = new RECTANGLE();
			changeRect.Left = (int)System.Math.Floor((box.Left - _origin.X) / _stepSize.Width);
			if (changeRect.Left < 0)
				changeRect.Left = 0;
			changeRect.Right = (int)System.Math.Ceiling((box.Right - _origin.X) / _stepSize.Width);
			if (changeRect.Right > _cachedUnsmoothedGrid.GetLength(0))
				changeRect.Right = _cachedUnsmoothedGrid.GetLength(0);
			changeRect.Top = (int)System.Math.Ceiling((box.Top - _origin.Y) / _stepSize.Height);
			if (changeRect.Top > _cachedUnsmoothedGrid.GetLength(1))
				changeRect.Top = _cachedUnsmoothedGrid.GetLength(1);
			changeRect.Bottom = (int)System.Math.Floor((box.Bottom - _origin.Y) / _stepSize.Height);
			if (changeRect.Bottom < 0)
				changeRect.Bottom = 0;

			for (int i = changeRect.Left; i < changeRect.Right; i++)
			{
				for (int j = changeRect.Bottom; j < changeRect.Top; j++)
				{
					_cachedUnsmoothedGrid[i, j] = float.NegativeInfinity;
				}
			}
			
			RECTANGLE smoothedRect = changeRect;
			smoothedRect.Left = smoothedRect.Left - borderSize;
			if (smoothedRect.Left < 0)
				smoothedRect.Left = 0;
			smoothedRect.Right = smoothedRect.Right + borderSize;
			if (smoothedRect.Right > _cachedGrid.GetLength(0))
				smoothedRect.Right = _cachedGrid.GetLength(0);
			smoothedRect.Top = smoothedRect.Top + borderSize;
			if (smoothedRect.Top > _cachedGrid.GetLength(1))
				smoothedRect.Top = _cachedGrid.GetLength(1);
			smoothedRect.Bottom = smoothedRect.Bottom - borderSize;
			if (smoothedRect.Bottom < 0)
				smoothedRect.Bottom = 0;

			for (int i = smoothedRect.Left; i < smoothedRect.Right; i++)
			{
				for (int j = smoothedRect.Bottom; j < smoothedRect.Top; j++)
				{
					_cachedGrid[i, j] = float.NegativeInfinity;
				}
			}

		}

		/// <summary>
		/// Rebuilds every cell marked with negative infinity. The marked unsmoothed cells are reset
		/// to NaN, and their bounding rectangle is refilled by the current mode. Marked smoothed
		/// cells are then re-smoothed from the unsmoothed grid, or copied from it when no smoothing
		/// applies.
		/// </summary>
		private void RecalcUpdatesInGrid()
		{
			ThreadSync.Enter(this);
			try
			{
				int borderSize = (int)System.Math.Round(System.Math.Sqrt(_data.GridSize.Width * _data.GridSize.Width + _data.GridSize.Height * _data.GridSize.Height) * _data.SmoothRadius * 0.001);

				GridStatus gridStatus = new GridStatus();
				gridStatus.Origin = _origin;
				gridStatus.Size = _data.GridSize;
				gridStatus.StepSize = _stepSize;
				gridStatus.ColumnID = _data.ColumnID;
				gridStatus.ProjectedBox = _cachedProjBox;
				gridStatus.ProjectionMode = _data.GridProjectionMode;
				gridStatus.SmoothRadius = _data.SmoothRadius;
				gridStatus.UnsmoothedGrid = _cachedUnsmoothedGrid;

				// Starts inverted, so the first CombineL takes the first marked cell. RECTANGLE(x,
				// y + 1, x + 1, y) is the single cell at (x, y).
				RECTANGLE changeRect = new RECTANGLE();
				changeRect.Left = int.MaxValue;
				changeRect.Right = int.MinValue;
				changeRect.Top = int.MinValue;
				changeRect.Bottom = int.MaxValue;
				for (int x = 0; x < _cachedUnsmoothedGrid.GetLength(0); x++)
				{
					for (int y = 0; y < _cachedUnsmoothedGrid.GetLength(1); y++)
					{
						if (!float.IsNegativeInfinity(_cachedUnsmoothedGrid[x, y]))
							continue;
						
						_cachedUnsmoothedGrid[x, y] = float.NaN;
						changeRect = changeRect.CombineL(new RECTANGLE(x, y + 1, x + 1, y));
					}
				}

				switch (gridStatus.ProjectionMode)
				{
					case GridProjectionMode.ValueAtCenter:
						FillGrid_ValueAtCenter(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.AddUpOverlapping:
						FillGrid_AddUpOverlapping(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.ProportionalSum:
						FillGrid_ProportionalSum(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
					case GridProjectionMode.CircleBuffer:
						FillGrid_CircleBuffer(_mapLayer.Map.Projection, changeRect, borderSize, gridStatus);
						break;
					case GridProjectionMode.TPS:
						FillGrid_ThinPlateSpline(_mapLayer.Map.Projection, changeRect, gridStatus);
						break;
				}
				
				if (borderSize > 0 && _data.GridProjectionMode != GridProjectionMode.CircleBuffer)
				{
					int weightLen = 2 * borderSize + 1;
					float[] weight = new float[weightLen];
					float sum = 0;
					for (int i = 0; i < weightLen; i++)
					{
						double dx = (i - weightLen / 2) / ((float)borderSize / 3.0f);
						weight[i] = (float)System.Math.Exp(-0.5 * dx * dx);
						sum += weight[i];
					}
					for (int i = 0; i < weightLen; i++)
					{
						weight[i] = weight[i]/ sum;
					}
					
					RECTANGLE smoothedRect = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);					
					for (int x = 0; x < _cachedGrid.GetLength(0); x++)
					{
						for (int y = 0; y < _cachedGrid.GetLength(1); y++)
						{
							if (float.IsNegativeInfinity(_cachedGrid[x, y]))
							{
								_cachedGrid[x, y] = float.NaN;
								smoothedRect = smoothedRect.CombineL(new RECTANGLE(x, y + 1, x + 1, y));
							}
						}
					}
					// Same gather smoothing as UpdateGridCells, limited to the bounding rectangle
					// of the marked smoothed cells.
					for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
					{
						for (int x = smoothedRect.Left; x < smoothedRect.Right; x++)
						{
							_cachedGrid[x,y] = 0;
							
							bool empty = true;
							for (int lx = -borderSize; lx <= borderSize; lx++)
							{
								if (x + lx < 0 || x + lx >= _data.GridSize.Width + 2 * borderSize || 
									float.IsNaN(_cachedUnsmoothedGrid[x + lx, y]))
									continue;
								{
									empty = false;
									_cachedGrid[x, y] += _cachedUnsmoothedGrid[x + lx, y] * weight[lx + borderSize];
								}
							}
							if (empty)
								_cachedGrid[x,y] = float.NaN;
						}
					}
					
					_gridMaxValue = 0;
					float[] list = new float[_data.GridSize.Height + 2 * borderSize];
					for (int x = smoothedRect.Left; x < smoothedRect.Right; x++)
					{
						for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
						{
							list[y] = 0.0f;
							bool empty = true;
							for (int ly = -borderSize; ly <= borderSize; ly++)
							{
								if (y + ly >= 0 && y + ly < _data.GridSize.Height + 2 * borderSize && !float.IsNaN(_cachedGrid[x, y + ly]))
								{
									empty = false;
									list[y] += _cachedGrid[x, y + ly] * weight[ly + borderSize];
								}
							}
							if (empty)
								list[y] = float.NaN;
						}
						for (int y = smoothedRect.Bottom; y < smoothedRect.Top; y++)
							_cachedGrid[x,y] = list[y];
					}
				}
				else
				{
					// Without smoothing, CalculateGrid set both cache fields to the same array, so
					// for such caches this loop writes each cell onto itself.
					for (int y = changeRect.Bottom; y < changeRect.Top; y++)
					{
						for (int x = changeRect.Left; x < changeRect.Right; x++)
						{
							_cachedGrid[x, y] = _cachedUnsmoothedGrid[x, y];
						}
					}
				}
				
				
				// Only the core GridSize range is scanned for the height scale, starting after
				// the margin.
				_gridMaxValue = 0;
				for (int x = borderSize; x < _data.GridSize.Width + borderSize; x++)
				{
					for (int y = borderSize; y < _data.GridSize.Height + borderSize; y++)
					{
						if (!float.IsNaN(_cachedGrid[x,y]))
							_gridMaxValue = System.Math.Max(_gridMaxValue, System.Math.Abs(_cachedGrid[x,y]));
					}
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}
	


		/// <summary>
		/// Drops the cache. The next CacheGrid call rebuilds it, and until then UpdateGridCells and
		/// UncacheGrid(int) do no partial work.
		/// </summary>
		private void UncacheGrid()
		{
			_cachedProjection = null;
			_cachedGrid = null;
			_cachedUnsmoothedGrid = null;
		}
		#endregion

		#region Dispose and Destruct

		public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
		}

		/// <summary>
		/// Clears the cache, the event subscriptions and the settings. Afterwards the guarded
		/// getters and setters throw ObjectDisposedException. Suppressing finalization keeps the
		/// finalizer from running this a second time.
		/// </summary>
		public void Dispose()
		{
			UncacheGrid();
			DeregisterEvents();
			_data = null;
			_disposed = true;
			System.GC.SuppressFinalize(this);
		}

		~GridRenderer()
		{
			if (!_disposed)
				Dispose();
		}

		
		#endregion
		
		#region Legend
		/// <summary>
		/// Getters take a read lock inside a transaction. Setters take a write lock and return
		/// early when nothing changes; otherwise they wrap the change, with its undo snapshot, in
		/// LegendSettingsChanged events. The legend properties below follow the same pattern.
		/// </summary>
		public bool AdjustLegendAutomatically
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction();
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
				try
				{
					_owner.WriteLock(ta);
					
					if (value == _data.AdjustLegendAutomatically)
						return;
					
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = value;
					// Turning automatic text on regenerates the title, subtitle and captions at
					// once.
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
		
		/// <summary>
		/// Regenerates the title from the column name and the subtitle from the layer name. Every
		/// caption is rebuilt from the category bounds and the column's format, prefix and suffix.
		/// It needs one caption slot per category, which SetParameter ensures. Example: bounds 1
		/// and 5 with GreaterEqual_Less_Greater and {0:f4} give "≥ # 1.0000 # - # &lt; # 5.0000",
		/// five cells.
		/// </summary>
		private void UpdateLegendAutoText()
		{
			string captionFormat = null;
			IColumn column = _layer.GetColumnByID(_data.ColumnID);
			string prefix, suffix;
			if (column != null)
			{
                prefix = column.Prefix;
                suffix = column.Suffix;
				switch (column.Type) {
					case ColumnType.TT_Real:
					case ColumnType.TT_Integer:
						if (column.ShowThousandSeparator)
							captionFormat = "{0:n4}";
						else
							captionFormat = "{0:f4}";
						break;
					case ColumnType.TT_Decimal:
						if (column.ShowThousandSeparator)
							captionFormat = "{0:n" + (column.DecimalPlaces + 2) + "}";
						else
							captionFormat = "{0:f" + (column.DecimalPlaces + 2) + "}";
						break;
				}
				_data.LegendTitle = column.Name;
			}
			else
			{
                prefix = "";
                suffix = "";
				_data.LegendTitle = "";
			}
			_data.LegendSubtitle = _layer.Name;
			if (captionFormat == null)
				captionFormat = "{0:n4}";
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				switch (_data.Categories[i].InclusionMode)
				{
					case BoundInclusionMode.Less:
						_data.CategoryCaptions[i] = "< # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].UpperBound) + suffix;
						break;
					case BoundInclusionMode.Greater_Less:
						_data.CategoryCaptions[i] = "> # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].LowerBound) + suffix;
						break;
					case BoundInclusionMode.LessEqual:
						_data.CategoryCaptions[i] = "≤ # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].UpperBound) + suffix;
						break;
					case BoundInclusionMode.GreaterEqual_Less_Greater:
						_data.CategoryCaptions[i] = "≥ # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].LowerBound) + suffix + " # - # < # " +
							prefix + string.Format(captionFormat, (float)_data.Categories[i].UpperBound) + suffix;
						break;
					case BoundInclusionMode.Greater_LessEqual_Greater:
						_data.CategoryCaptions[i] = "> # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].LowerBound) + suffix + " # - # ≤ # " +
							prefix + string.Format(captionFormat, (float)_data.Categories[i].UpperBound) + suffix;
						break;
					default:
						_data.CategoryCaptions[i] = "≥ # " + prefix + string.Format(captionFormat, (float)_data.Categories[i].LowerBound) + suffix;
						break;
				}
			}
		}
		
		/// <summary>
		/// Only the post event updates the legend, once the new name is in place.
		/// </summary>
		private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (postEvent)
				LegendUpdate();
		}
		
		/// <summary>
		/// Try to update the legend texts because something that is used in the generation of
		/// texts has changed.
		/// </summary>
		/// <returns>Whether an update was performed.</returns>
		public bool LegendUpdate()
		{
			if (_data.AdjustLegendAutomatically)
			{
				// Fires in the backend's current transaction instead of opening a new one.
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				UpdateLegendAutoText();
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Object counts are never shown; the setter ignores its value.
		/// </summary>
		public bool ShowLegendObjectCount
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		
		public string LegendTitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction();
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
				try
				{
					_owner.WriteLock(ta);
					if (value == null)
						value = "";
					if (value.Equals(_data.LegendTitle))
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					// Editing the title by hand turns automatic legend text off, so
					// UpdateLegendAutoText no longer replaces it.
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction();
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
				try
				{
					_owner.WriteLock(ta);
					if (value == null)
						value = "";
					if (value.Equals(_data.LegendSubtitle))
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					// As with the title, a hand-edited subtitle turns automatic text off.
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction();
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
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");
				try
				{
					_owner.WriteLock(ta);
					// Fewer than one column is raised to one.
					if (value < 1)
						value = 1;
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
		/// Builds the callback for editing one legend text. Field -2 is the title, -1 the subtitle,
		/// and 0 and up a category caption, where part picks one '#'-separated piece. A field or
		/// part out of range gives null. Each edit runs in its own write transaction with undo and
		/// turns automatic text off.
		/// </summary>
		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field, int part)
		{
			if (field >= _data.CategoryCaptions.Length)
				return null;
			if (field < -2)
				return null;
			if (field == -2)
				return delegate(string newText)
				{
					if (_disposed)
						throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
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
			if (field == -1)
				return delegate(string newText)
				{
					if (_disposed)
						throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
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
			// The part index is checked against the caption as it is now. The callback splits the
			// caption again when it runs, so edits made to other parts in between are kept.
			string[] parts = _data.CategoryCaptions[field].Split('#');
			if (part < 0 || part >= parts.Length)
				return null;
			return delegate(string newText)
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
				try
				{
					_owner.WriteLock(ta);
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = false;
					string[] newParts = _data.CategoryCaptions[field].Split('#');
					newParts[part] = newText;
					_data.CategoryCaptions[field] = String.Join("#", newParts);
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
		/// Assembles the legend. The title and subtitle come first as headings when non-empty. Then
		/// a table has one row per category, with a brush swatch in column 0 and the caption's
		/// '#'-separated parts in the following columns. The table is as wide as the longest
		/// caption plus one.
		/// </summary>
		public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock group = new GroupLegendBlock();
			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(string.Empty))
			{
				group.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Heading1, StringAlignment.Near, CreateLegendTextCallback(-2, 0)));
			}
			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(string.Empty))
			{
				group.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Heading2, StringAlignment.Near, CreateLegendTextCallback(-1, 0)));
			}

			List<string[]> titles = new List<string[]>();
			int maxTitleCount = 0;
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				string[] titleParts = _data.CategoryCaptions[i].Split('#');
				maxTitleCount = Math.Max(titleParts.Length, maxTitleCount);
				titles.Add(titleParts);
			}
			TableLegendBlock table = new TableLegendBlock(_data.Categories.Length, maxTitleCount + 1, _data.LegendColumns);
			group.AddChild(table);
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				table.SetChild(i, 0, new BrushLegendBlock(_data.Brushes[i]));
				for (int j = 0; j < titles[i].Length; j++)
				{
					table.SetChild(i, j + 1, new TextLegendBlock(titles[i][j], LegendTextStyle.Normal, StringAlignment.Far, CreateLegendTextCallback(i, j)));
				}
			}
			
			return group;
		}
		
		#endregion
		
		#region Layer Dependency Checks and Conversion
		public bool SupportsRectangle
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a zero-size rectangle at the object's projected centroid in layout coordinates.
		/// </summary>
		public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
		{
			Point p = _layer.GetGeoObjectCentroid_Unsorted_Impl(objectIndex);
			IMap map = skinItem.Map;
			PointF layoutP = map.Transformation.ApplyForward(map.Projection.Project(p));
			return new RectF(layoutP.X, layoutP.Y, layoutP.X, layoutP.Y);
		}

		public void GetUsedResources(Dictionary<string, bool> usedResources)
		{
		}

		public bool UsesIndividualPens { get { return false; } }
		public bool UsesIndividualBrushes { get { return false; } }
		public bool UsesIndividualSymbols { get { return false; } }
		
		/// <summary>
		/// Converts the label point from layout back to geographic coordinates; the isInverse
		/// result is discarded.
		/// </summary>
		public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
		{
			bool isInverse;
			return Map.LayoutToGeo(projection, transformation, labelPoint, out isInverse);
		}
		
		public void AddRedrawIndex(Column column, int objIndex, bool onlyActiveUser)
		{
		}
		#endregion
		
		#region Attribute Query Functionality
		
		public bool SupportsAttributeQuery { get { return false; } }
		
		#endregion

		#region Misc
		
		/// <summary>
		/// When references change, this renderer only drops its cache; the grid is rebuilt on next
		/// use.
		/// </summary>
		public void UpdateReferences()
		{
			UncacheGrid();
		}
		#endregion

		#region XML Import and Export
		
		/// <summary>
		/// TPS mode reports a higher minimum version than the other modes.
		/// </summary>
		public virtual ushort GetMinimumVersion(bool keepLow)
		{
			if (_data.GridProjectionMode == GridProjectionMode.TPS)
				return 2816;
			return 256;
		}
		
		/// <summary>
		/// Writes the attributes and children that LoadData(XmlElement) reads, under the same
		/// names. Null captions, title and subtitle are left out, and the loader reads them back as
		/// empty strings.
		/// </summary>
		public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			// Saving with blocks sets the write-back offset to 1, the same value the XML
			// constructors use.
			if (saveBlocks)
				_writeBackInternalOffset = 1;
			XmlElement element = xmlDoc.CreateElement("gridRenderer");

			element.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
			element.SetAttribute("gridProjection", _data.GridProjectionMode.ToString());
			element.SetAttribute("gridWidth", XmlTools.Format(_data.GridSize.Width));
			element.SetAttribute("gridHeight", XmlTools.Format(_data.GridSize.Height));
			element.SetAttribute("smoothRadius", XmlTools.Format(_data.SmoothRadius));
			element.SetAttribute("height", XmlTools.Format(_data.Height));
			element.SetAttribute("drawEmptyCells", XmlTools.Format(_data.DrawEmptyCells));
			element.SetAttribute("drawGridLines", XmlTools.Format(_data.DrawOutlines));
			element.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
			
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				XmlElement category = xmlDoc.CreateElement("category");
				element.AppendChild(category);
				category.SetAttribute("lower", XmlTools.Format(_data.Categories[i].LowerBound));
				category.SetAttribute("upper", XmlTools.Format(_data.Categories[i].UpperBound));
				if (_data.CategoryCaptions[i] != null)
					category.SetAttribute("description", _data.CategoryCaptions[i]);
				
				category.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[i]));
			}
			
			XmlElement legend = xmlDoc.CreateElement("legend");
			element.AppendChild(legend);
			legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			legend.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			if (_data.LegendTitle != null)
				legend.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				legend.SetAttribute("subtitle", _data.LegendSubtitle);

			return element;

		}
		
		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue)
		{
			FinishImport(source, keyRewriteTable);
		}
		#endregion
		
		#region Resource Testing

		public void TestRealloc(Dictionary<string, long> updates)
		{
		}

		public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
		}
		#endregion
		
		#region Undo
		/// <summary>
		/// Undo snapshot of the settings. MemorySize is a fixed estimate plus amounts per category,
		/// brush and caption.
		/// </summary>
		private class Memento: IMemento
		{
			public unsafe int MemorySize
			{
				get
				{
					int size = 344;
					
					if (Data.Categories != null)
					{
						size += Data.Categories.Length * sizeof(CategoryRange);
					}
					
					if (Data.Brushes != null)
					{
						size += Data.Brushes.Length * 20;
					}
					if (Data.CategoryCaptions != null)
					{
						size += Data.CategoryCaptions.Length * 64;
					}
					size += 256;									// Legend Texts
					return size;
				}
			}
			
			public GridRendererData Data;
		}
		
		#endregion
	}
}
