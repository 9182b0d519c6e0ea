/*
 * Colours map objects by the value ranges of two numeric columns: each object's value on each
 * column selects a range, and the pair of ranges selects a cell in three style matrices (brushes,
 * pens and symbols). Data comes from a binary record or from XML. Normalize then sizes every
 * matrix to the range counts, and UpdateParentAttributes flattens the matrices row by row into the
 * base class lists. GetCellIndex returns x * ny + y, which matches that flattening, so the index
 * methods point straight into those lists. BeginDraw must run before the index methods, because it
 * caches the two columns. SetParameter replaces the data inside a transaction and fires
 * RendererDataChanged before and after the change, which HandleDataChanged uses to move the column
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Portfolio renderer (type 4): shades the objects by the value ranges of two numeric data
	/// columns at once. Range x of column X and range y of column Y give the cell [x, y] of the
	/// style matrix: a brush (area layers), pen (line layers) or symbol (point layers). The style
	/// lists of the base class hold the matrix row by row, so cell [x, y] is entry
	/// x * CategoriesY.Length + y. Built like the category renderer, with two axes.
	/// </summary>
	public class PortfolioRenderer : RendererBase
	{
		/// <summary>
		/// Holds the ranges, the style matrices, the legend texts and the size stagger.
		/// SetParameter and RestoreState replace it as a whole, and Dispose sets it to null.
		/// </summary>
		private PortfolioRendererData _data;
		/// <summary>
		/// Set by InitPens on non-line layers when the map layer also has an individual renderer;
		/// GetPenIndex then forwards outline pen lookups to it.
		/// </summary>
		private IndividualRenderer _penRenderer;
		/// <summary>
		/// Cached by BeginDraw from the column ID. When the ID matches no column it is null, and
		/// GetAxisIndex then treats the axis as having one range.
		/// </summary>
		private Column _columnX;
		private Column _columnY;

		public PortfolioRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			// _layer is set before ReadData because its Type decides which style record, brush,
			// pen or symbol, is read for each cell.
			_layer = owner.Layer;
			// CreateCopy passes a null reader here, which gives empty data; the copied data
			// arrives afterwards through SetParameter.
			_data = ReadData(br, legendSettings, _layer.Type, _owner.Project);
			UpdateParentAttributes();
		}

		public PortfolioRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			_data = ReadData(element);
			UpdateParentAttributes();
			// This is the same flag CreateXml sets when saveBlocks is true.
			_writeBackInternalOffset = 1;
		}

		#region Data shared with the symbol portfolio renderer
		/// <summary>
		/// The cell of an object: x * yCount + y, or -1 for a null value or a value outside the
		/// ranges of either axis. An axis without a column (ID -1) has the single range 0.
		/// </summary>
		internal static int GetCellIndex(PortfolioRendererData data, Column columnX, Column columnY, int objectIndex)
		{
			// Worked example with 3 X ranges and 4 Y ranges: x = 2 and y = 1 give 2 * 4 + 1 = 9,
			// the tenth entry of the flattened lists.
			int x = GetAxisIndex(columnX, data.CategoriesX, objectIndex);
			int y = GetAxisIndex(columnY, data.CategoriesY, objectIndex);
			if (x < 0 || y < 0)
				return -1;
			// Math.Max keeps the row width at least 1, so an empty Y range list cannot make every
			// row collapse onto the same index.
			return x * Math.Max(1, data.CategoriesY.Length) + y;
		}

		private static int GetAxisIndex(Column column, CategoryRange[] categories, int objectIndex)
		{
			// An axis without a column matches only when it has exactly one range; with zero
			// ranges or with several, every object falls outside.
			if (column == null)
				return categories.Length == 1 ? 0 : -1;
			// Null values are checked before the value is read, so a null never lands in a range
			// as some default number.
			if (column.IsNullable_Impl && column.IsNull_Impl(objectIndex))
				return -1;
			return Column.GetCategoryIndex(column.GetValueAsDecimal(objectIndex), categories);
		}

		/// <summary>
		/// Every range takes its axis' inclusion mode; the style matrices are padded with
		/// defaults, or cut, to one cell per range pair.
		/// </summary>
		internal static void Normalize(PortfolioRendererData data)
		{
			// Inclusion modes are stored once per axis in both file forms, so they are copied onto
			// every range after loading.
			for (int i = 0; i < data.CategoriesX.Length; i++)
				data.CategoriesX[i].InclusionMode = data.BoundInclusionModeX;
			for (int i = 0; i < data.CategoriesY.Length; i++)
				data.CategoriesY[i].InclusionMode = data.BoundInclusionModeY;
			// All three matrices are sized, whatever the layer type, so the cell loops elsewhere
			// can index any of them without a bounds check.
			int nx = data.CategoriesX.Length, ny = data.CategoriesY.Length;
			data.Brushes = Resize(data.Brushes, nx, ny, BrushDescription.CreateDefault());
			data.Pens = Resize(data.Pens, nx, ny, PenDescription.CreateDefault());
			data.Symbols = Resize(data.Symbols, nx, ny, SymbolDescription.CreateDefault());
		}

		private static T[,] Resize<T>(T[,] matrix, int nx, int ny, T fill)
		{
			// When the size already matches, the same matrix is returned and its cells are kept as
			// they are.
			if (matrix != null && matrix.GetLength(0) == nx && matrix.GetLength(1) == ny)
				return matrix;
			// Overlapping cells are copied and new cells get fill. For example, resizing 2×3 to
			// 3×2 keeps cells [0..1, 0..1], drops column 2 and fills row 2.
			T[,] result = new T[nx, ny];
			for (int x = 0; x < nx; x++)
				for (int y = 0; y < ny; y++)
					result[x, y] = (matrix != null && x < matrix.GetLength(0) && y < matrix.GetLength(1)) ? matrix[x, y] : fill;
			return result;
		}

		/// <summary>
		/// The size of cell [x, y] after the size stagger: Constant gives every cell the first
		/// size, Staggered spreads the sizes evenly from the first to the last over the X ranges.
		/// </summary>
		internal static float StaggeredSize(PortfolioRendererData data, int x, float size)
		{
			// Only the X index affects the size; every Y range in the same X row gets the same
			// size.
			switch (data.SizeStagger.Type)
			{
				case SizeStaggerType.Constant:
					return data.SizeStagger.FirstSize;
				case SizeStaggerType.Staggered:
					// With one X range or less, the division below would be by zero or negative,
					// so the first size is used.
					if (data.SizeStagger.FirstSize == data.SizeStagger.LastSize || data.CategoriesX.Length <= 1)
						return data.SizeStagger.FirstSize;
					// Worked example: FirstSize 2, LastSize 8 and 4 X ranges give 2, 4, 6 and 8
					// for x = 0 to 3; x = 2 gives 2 + 2/3 × 6 = 6.
					return data.SizeStagger.FirstSize + (float)x / (data.CategoriesX.Length - 1) *
						(data.SizeStagger.LastSize - data.SizeStagger.FirstSize);
			}
			// For other stagger types, such as None, the cell keeps its own stored size.
			return size;
		}

		/// <summary>
		/// XML form: the two columns and bound modes, one "rangeX" and one "rangeY" element per
		/// range, one "cell" element per cell (x, y and its brush, pen and symbol), the legend.
		/// </summary>
		internal static PortfolioRendererData ReadData(XmlElement element)
		{
			PortfolioRendererData data = new PortfolioRendererData();
			data.ColumnID_X = XmlTools.ParseIntAttribute(element, "columnIdX", -1);
			data.ColumnID_Y = XmlTools.ParseIntAttribute(element, "columnIdY", -1);
			data.BoundInclusionModeX = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundTypeX", BoundInclusionMode.LessEqThan);
			data.BoundInclusionModeY = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundTypeY", BoundInclusionMode.LessEqThan);
			data.UseIndividualLineWidths = XmlTools.ParseBooleanAttribute(element, "indivLineWidths", false);
			data.DrawObjectOutlines = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
			data.DrawTransparent = XmlTools.ParseBooleanAttribute(element, "drawTransparent", false);
			// CreateXml writes these three attributes only when the stagger type is not None, so
			// an absent attribute reads back as None with sizes of 0.
			data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);

			data.CategoriesX = ReadRanges(element, "rangeX");
			data.CategoriesY = ReadRanges(element, "rangeY");
			// Normalize runs before the cells are read, so the matrices already have one default
			// entry per range pair and missing cells keep that default.
			Normalize(data);
			foreach (XmlElement cell in element.SelectNodes("cell"))
			{
				int x = XmlTools.ParseIntAttribute(cell, "x", -1);
				int y = XmlTools.ParseIntAttribute(cell, "y", -1);
				// Cells with out-of-range coordinates are skipped without an error. A repeated
				// coordinate overwrites the earlier cell, because the last one read wins.
				if (x < 0 || y < 0 || x >= data.CategoriesX.Length || y >= data.CategoriesY.Length)
					continue;
				// Each style element is read if present, whatever the layer type; CreateXml writes
				// only the style for the layer's type.
				XmlElement b = (XmlElement)cell.SelectSingleNode("brush");
				if (b != null) data.Brushes[x, y] = XmlTools.ParseBrushElement(b);
				XmlElement p = (XmlElement)cell.SelectSingleNode("pen");
				if (p != null) data.Pens[x, y] = XmlTools.ParsePenElement(p);
				XmlElement s = (XmlElement)cell.SelectSingleNode("symbol");
				if (s != null) data.Symbols[x, y] = XmlTools.ParseSymbolElement(s);
			}

			// Without a legend element, the legend fields keep the values of a fresh
			// PortfolioRendererData.
			XmlElement legend = (XmlElement)element.SelectSingleNode("legend");
			if (legend != null)
			{
				data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legend, "autoText", true);
				data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legend, "objectCount", false);
				data.LegendTitle = XmlTools.GetStringAttribute(legend, "title", "");
				data.LegendSubtitle = XmlTools.GetStringAttribute(legend, "subtitle", "");
				data.LegendAxisCaptionX = XmlTools.GetStringAttribute(legend, "captionX", "");
				data.LegendAxisCaptionY = XmlTools.GetStringAttribute(legend, "captionY", "");
			}
			return data;
		}

		private static CategoryRange[] ReadRanges(XmlElement element, string name)
		{
			List<CategoryRange> ranges = new List<CategoryRange>();
			// Ranges keep document order, so the position of each element becomes its range index.
			// A missing bound reads as 0, and the inclusion mode is set later by Normalize.
			foreach (XmlElement e1 in element.SelectNodes(name))
			{
				CategoryRange range = new CategoryRange();
				range.LowerBound = XmlTools.ParseDecimalAttribute(e1, "lower", 0);
				range.UpperBound = XmlTools.ParseDecimalAttribute(e1, "upper", 0);
				ranges.Add(range);
			}
			return ranges.ToArray();
		}

		internal static XmlElement CreateXml(XmlDocument xmlDoc, string tagName, PortfolioRendererData data, LayerType styleKind, Project project)
		{
			XmlElement e = xmlDoc.CreateElement(tagName);
			e.SetAttribute("columnIdX", XmlTools.Format(data.ColumnID_X));
			e.SetAttribute("columnIdY", XmlTools.Format(data.ColumnID_Y));
			e.SetAttribute("boundTypeX", data.BoundInclusionModeX.ToString());
			e.SetAttribute("boundTypeY", data.BoundInclusionModeY.ToString());
			e.SetAttribute("indivLineWidths", XmlTools.Format(data.UseIndividualLineWidths));
			e.SetAttribute("drawObjects", XmlTools.Format(data.DrawObjectOutlines));
			e.SetAttribute("drawTransparent", XmlTools.Format(data.DrawTransparent));
			// Size stagger attributes are left out when the type is None, which matches the
			// defaults ReadData applies.
			if (data.SizeStagger.Type != SizeStaggerType.None)
			{
				e.SetAttribute("sizeStagger", data.SizeStagger.Type.ToString());
				e.SetAttribute("minStaggerSize", XmlTools.Format(data.SizeStagger.FirstSize));
				e.SetAttribute("maxStaggerSize", XmlTools.Format(data.SizeStagger.LastSize));
			}
			WriteRanges(xmlDoc, e, "rangeX", data.CategoriesX);
			WriteRanges(xmlDoc, e, "rangeY", data.CategoriesY);
			// One cell element is written for every range pair, so a reader of this XML sees the
			// full matrix. Only the style matching styleKind is written, so the other two kinds
			// reload as defaults.
			for (int x = 0; x < data.CategoriesX.Length; x++)
			{
				for (int y = 0; y < data.CategoriesY.Length; y++)
				{
					XmlElement cell = xmlDoc.CreateElement("cell");
					e.AppendChild(cell);
					cell.SetAttribute("x", XmlTools.Format(x));
					cell.SetAttribute("y", XmlTools.Format(y));
					switch (styleKind)
					{
						case LayerType.Polygon:
							cell.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", data.Brushes[x, y]));
							break;
						case LayerType.Line:
							cell.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", data.Pens[x, y]));
							break;
						case LayerType.Point:
							// The symbol is passed by ref, so CreateSymbolElement can change the
							// stored cell; the instance CreateXml rebuilds the flat lists
							// afterwards for this reason.
							cell.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref data.Symbols[x, y], project));
							break;
					}
				}
			}
			// The legend element is always written, and null texts become empty strings. Legend
			// fonts are not part of the XML form.
			XmlElement c = xmlDoc.CreateElement("legend");
			e.AppendChild(c);
			c.SetAttribute("autoText", XmlTools.Format(data.AdjustLegendAutomatically));
			c.SetAttribute("objectCount", XmlTools.Format(data.ShowLegendObjectCounts));
			c.SetAttribute("title", data.LegendTitle ?? "");
			c.SetAttribute("subtitle", data.LegendSubtitle ?? "");
			c.SetAttribute("captionX", data.LegendAxisCaptionX ?? "");
			c.SetAttribute("captionY", data.LegendAxisCaptionY ?? "");
			return e;
		}

		private static void WriteRanges(XmlDocument xmlDoc, XmlElement parent, string name, CategoryRange[] ranges)
		{
			foreach (CategoryRange range in ranges)
			{
				XmlElement e1 = xmlDoc.CreateElement(name);
				parent.AppendChild(e1);
				// Only the bounds are stored per range; the inclusion mode travels once per axis
				// as boundTypeX and boundTypeY.
				e1.SetAttribute("lower", XmlTools.Format(range.LowerBound));
				e1.SetAttribute("upper", XmlTools.Format(range.UpperBound));
			}
		}

		/// <summary>
		/// Binary form: the header, the title, subtitle and both axis captions, the X ranges, the
		/// Y ranges, then one style record per cell, row by row (brush, pen or symbol by
		/// styleKind). A null reader gives empty data.
		/// </summary>
		internal static PortfolioRendererData ReadData(BinaryReader br, LegendSettings legendSettings, LayerType styleKind, IProject project)
		{
			PortfolioRendererData data = new PortfolioRendererData();
			if (br == null)
				return data;

			// The header holds the counts and string lengths needed to read the rest. The order of
			// reads here must match the order of writes in SaveData exactly.
			RGX_PortfolioRenderer rgx = RGX_PortfolioRenderer.ReadFrom(br);
			data.ColumnID_X = rgx.ColumnIDX;
			data.ColumnID_Y = rgx.ColumnIDY;
			data.BoundInclusionModeX = (BoundInclusionMode)rgx.BoundInclusionModeX;
			data.BoundInclusionModeY = (BoundInclusionMode)rgx.BoundInclusionModeY;
			data.UseIndividualLineWidths = rgx.UseIndividualLineWidths != 0;
			data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
			data.ShowLegendObjectCounts = rgx.ShowLegendObjectCounts != 0;
			// The four legend fonts go only into legendSettings; the returned data does not keep
			// them, and without settings they are read and dropped.
			if (legendSettings != null)
			{
				legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
				legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
				legendSettings.Heading3Font = rgx.LegendAxisFont.ToFontDescription();
				legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
			}
			// Strings have no terminator; each one is exactly the byte count stored in the header.
			// BinaryReader.ReadBytes returns fewer bytes at the end of the stream, which gives a
			// shorter string.
			data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
			data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));
			data.LegendAxisCaptionX = Encoding.UTF8.GetString(br.ReadBytes(rgx.XAxisTitleLength));
			data.LegendAxisCaptionY = Encoding.UTF8.GetString(br.ReadBytes(rgx.YAxisTitleLength));

			data.CategoriesX = ReadRanges(br, rgx.CategoryCountX);
			data.CategoriesY = ReadRanges(br, rgx.CategoryCountY);
			// Normalize sizes the matrices to the range counts just read, so the cell loop below
			// writes into valid cells.
			Normalize(data);
			for (int x = 0; x < rgx.CategoryCountX; x++)
			{
				for (int y = 0; y < rgx.CategoryCountY; y++)
				{
					// For a layer type other than the three listed, no cell records are read,
					// which matches SaveData and GetDataSize, which write and count none.
					switch (styleKind)
					{
						case LayerType.Polygon:
							data.Brushes[x, y] = RGX_BrushDescription.ReadFrom(br).ToBrushDescription();
							break;
						case LayerType.Line:
							data.Pens[x, y] = RGX_PenDescription.ReadFrom(br).ToPenDescription();
							break;
						case LayerType.Point:
							data.Symbols[x, y] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
							break;
					}
				}
			}
			return data;
		}

		private static CategoryRange[] ReadRanges(BinaryReader br, int count)
		{
			CategoryRange[] ranges = new CategoryRange[count];
			for (int i = 0; i < count; i++)
			{
				RGX_CategoryRange cr = RGX_CategoryRange.ReadFrom(br);
				// The bounds are assigned field by field into the array element. The inclusion
				// mode is not in the range record; Normalize sets it from the header.
				ranges[i].LowerBound = cr.LowerBound;
				ranges[i].UpperBound = cr.UpperBound;
			}
			return ranges;
		}

		internal static unsafe int GetDataSize(PortfolioRendererData data, LayerType styleKind)
		{
			// The result must equal the number of bytes SaveData writes, in the same parts:
			// header, four UTF-8 strings, all ranges, and one style record per cell.
			int size = sizeof(RGX_PortfolioRenderer);
			size += Encoding.UTF8.GetByteCount(data.LegendTitle ?? "") + Encoding.UTF8.GetByteCount(data.LegendSubtitle ?? "");
			size += Encoding.UTF8.GetByteCount(data.LegendAxisCaptionX ?? "") + Encoding.UTF8.GetByteCount(data.LegendAxisCaptionY ?? "");
			// Worked example: 3 X ranges and 2 Y ranges on a polygon layer add 5 range records
			// here and 6 brush records below.
			size += (data.CategoriesX.Length + data.CategoriesY.Length) * sizeof(RGX_CategoryRange);
			int styleSize = 0;
			switch (styleKind)
			{
				case LayerType.Polygon: styleSize = sizeof(RGX_BrushDescription); break;
				case LayerType.Line: styleSize = sizeof(RGX_PenDescription); break;
				case LayerType.Point: styleSize = sizeof(RGX_SymbolDescription); break;
			}
			// For a layer type other than polygon, line or point, styleSize stays 0 and no cell
			// bytes are counted.
			return size + data.CategoriesX.Length * data.CategoriesY.Length * styleSize;
		}

		internal static void SaveData(BinaryWriter bw, PortfolioRendererData data, LayerType styleKind, IProject project)
		{
			RGX_PortfolioRenderer rgx = new RGX_PortfolioRenderer();
			rgx.ColumnIDX = data.ColumnID_X;
			rgx.ColumnIDY = data.ColumnID_Y;
			rgx.CategoryCountX = data.CategoriesX.Length;
			rgx.CategoryCountY = data.CategoriesY.Length;
			rgx.BoundInclusionModeX = (byte)data.BoundInclusionModeX;
			rgx.BoundInclusionModeY = (byte)data.BoundInclusionModeY;
			rgx.UseIndividualLineWidths = (byte)(data.UseIndividualLineWidths ? 1 : 0);
			rgx.AdjustLegendAutomatically = (byte)(data.AdjustLegendAutomatically ? 1 : 0);
			rgx.ShowLegendObjectCounts = (byte)(data.ShowLegendObjectCounts ? 1 : 0);
			// The four fonts are always written as defaults here, not taken from any legend
			// settings.
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendAxisFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			byte[] title = Encoding.UTF8.GetBytes(data.LegendTitle ?? "");
			byte[] subtitle = Encoding.UTF8.GetBytes(data.LegendSubtitle ?? "");
			byte[] captionX = Encoding.UTF8.GetBytes(data.LegendAxisCaptionX ?? "");
			byte[] captionY = Encoding.UTF8.GetBytes(data.LegendAxisCaptionY ?? "");
			// The lengths are UTF-8 byte counts, not character counts; "Ä" is one character but
			// two bytes, and ReadData reads exactly this many bytes.
			rgx.TitleLength = title.Length;
			rgx.SubtitleLength = subtitle.Length;
			rgx.XAxisTitleLength = captionX.Length;
			rgx.YAxisTitleLength = captionY.Length;
			rgx.WriteTo(bw);
			// BinaryWriter.Write(byte[]) writes only the raw bytes with no length prefix; the
			// lengths in the header above are what delimit the strings.
			bw.Write(title);
			bw.Write(subtitle);
			bw.Write(captionX);
			bw.Write(captionY);
			// All X ranges are written first, then all Y ranges, in the order ReadData reads them
			// using the two counts.
			foreach (CategoryRange range in data.CategoriesX.Concat(data.CategoriesY))
			{
				RGX_CategoryRange cr = new RGX_CategoryRange();
				cr.LowerBound = range.LowerBound;
				cr.UpperBound = range.UpperBound;
				cr.WriteTo(bw);
			}
			for (int x = 0; x < data.CategoriesX.Length; x++)
			{
				for (int y = 0; y < data.CategoriesY.Length; y++)
				{
					switch (styleKind)
					{
						case LayerType.Polygon:
							new RGX_BrushDescription(data.Brushes[x, y]).WriteTo(bw);
							break;
						case LayerType.Line:
							new RGX_PenDescription(data.Pens[x, y]).WriteTo(bw);
							break;
						case LayerType.Point:
							new RGX_SymbolDescription(data.Symbols[x, y], project).WriteTo(bw);
							break;
					}
				}
			}
		}

		/// <summary>
		/// The automatic legend texts: the layer name as title, the two column names as axis
		/// captions.
		/// </summary>
		internal static void FillLegendTexts(PortfolioRendererData data, Layer layer)
		{
			IColumn columnX = layer.GetColumnByID(data.ColumnID_X);
			IColumn columnY = layer.GetColumnByID(data.ColumnID_Y);
			data.LegendTitle = layer.Name;
			data.LegendSubtitle = "";
			// A column ID that matches no column gives an empty axis caption instead of failing.
			data.LegendAxisCaptionX = columnX == null ? "" : columnX.Name;
			data.LegendAxisCaptionY = columnY == null ? "" : columnY.Name;
		}

		/// <summary>
		/// The legend: title and subtitle (when not empty), then the matrix of styles with the
		/// range texts of both axes and the axis captions.
		/// </summary>
		internal static MapLegendBlock CreateLegendBlock(PortfolioRendererData data, Layer layer, Func<int, int, MapLegendBlock> cellBlock)
		{
			GroupLegendBlock groupBlock = new GroupLegendBlock();
			if (!string.IsNullOrEmpty(data.LegendTitle))
				groupBlock.AddChild(new TextLegendBlock(data.LegendTitle, LegendTextStyle.CategoryTitle, StringAlignment.Near, null));
			if (!string.IsNullOrEmpty(data.LegendSubtitle))
				groupBlock.AddChild(new TextLegendBlock(data.LegendSubtitle, LegendTextStyle.CategorySubtitle, StringAlignment.Near, null));

			string[] textsX = new string[data.CategoriesX.Length];
			string[] textsY = new string[data.CategoriesY.Length];
			string title, subtitle;
			// The title and subtitle outputs are not used; only the range texts in textsX and
			// textsY are needed here.
			MapLegendElement.UpdateLegendAutoText(data.CategoriesX, textsX, (Column)layer.GetColumnByID(data.ColumnID_X), layer, out title, out subtitle);
			MapLegendElement.UpdateLegendAutoText(data.CategoriesY, textsY, (Column)layer.GetColumnByID(data.ColumnID_Y), layer, out title, out subtitle);

			// The delegate supplies the inner cells, so each caller decides whether a cell shows a
			// brush, a pen or a symbol.
			PortfolioLegendBlock portfolio = new PortfolioLegendBlock(data.CategoriesX.Length, data.CategoriesY.Length);
			portfolio.SetXAxis(new TextLegendBlock(data.LegendAxisCaptionX ?? "", LegendTextStyle.CategorySubtitle, StringAlignment.Near, null));
			portfolio.SetYAxis(new TextLegendBlock(data.LegendAxisCaptionY ?? "", LegendTextStyle.CategorySubtitle, StringAlignment.Near, null));
			for (int x = 0; x < textsX.Length; x++)
				portfolio.SetXChild(x, new TextLegendBlock(LegendText(textsX[x]), LegendTextStyle.ItemText, StringAlignment.Near, null));
			for (int y = 0; y < textsY.Length; y++)
				portfolio.SetYChild(y, new TextLegendBlock(LegendText(textsY[y]), LegendTextStyle.ItemText, StringAlignment.Near, null));
			for (int x = 0; x < textsX.Length; x++)
				for (int y = 0; y < textsY.Length; y++)
					portfolio.SetInnerChild(x, y, cellBlock(x, y));
			groupBlock.AddChild(portfolio);
			return groupBlock;
		}

		// The range texts separate their parts by '#'; a legend shows them one space apart.
		private static string LegendText(string text)
		{
			// Newlines become spaces first, then the text is split on '#', each part is trimmed
			// and empty parts are dropped. For example, "10#-#20" becomes "10 - 20".
			return string.Join(" ", (text ?? "").Replace("\n", " ").Split('#').Select(part => part.Trim()).Where(part => part.Length > 0));
		}
		#endregion

		/// <summary>
		/// Rebuilds the flat style lists from the matrices (row by row) and applies the size
		/// stagger to pens and symbols.
		/// </summary>
		private void UpdateParentAttributes()
		{
			// The lists are cleared and refilled in the same x, y order, so list position x * ny +
			// y matches what GetCellIndex returns. Only the list for the layer's type is filled.
			_brushes.Clear();
			_pens.Clear();
			_symbols.Clear();
			for (int x = 0; x < _data.CategoriesX.Length; x++)
			{
				for (int y = 0; y < _data.CategoriesY.Length; y++)
				{
					switch (_layer.Type)
					{
						case LayerType.Polygon:
							_brushes.Add(_data.Brushes[x, y]);
							break;
						case LayerType.Line:
							PenDescription pen = _data.Pens[x, y];
							// The staggered size is set on the entry added to the list;
							// GetLegendBlock draws from these lists, so the legend shows the
							// staggered sizes too.
							pen.Size = StaggeredSize(_data, x, pen.Size);
							_pens.Add(pen);
							break;
						case LayerType.Point:
							SymbolDescription sym = _data.Symbols[x, y];
							sym.Size = StaggeredSize(_data, x, sym.Size);
							_symbols.Add(sym);
							break;
					}
				}
			}
		}

		protected override void UpdateChildAttributes()
		{
			// Only point layers copy back; for other types this does nothing.
			if (_layer.Type != LayerType.Point)
				return;
			int ny = _data.CategoriesY.Length;
			// This reverses the row-by-row flattening. With ny = 2, list entry 5 goes back to cell
			// [2, 1]. Entries beyond either count are ignored.
			for (int i = 0; i < _symbols.Count && i < _data.CategoriesX.Length * ny; i++)
				_data.Symbols[i / ny, i % ny] = _symbols[i];
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
			// Events are registered only when a layer is known, because every subscription below
			// needs _layer.
			if (_layer != null)
				RegisterEvents();
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// The copy starts from empty data, and SetParameter then deep-clones, normalizes and
			// flattens this renderer's data inside a transaction.
			PortfolioRenderer copy = new PortfolioRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		private void RegisterEvents()
		{
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			// These subscriptions target the columns that the IDs name at this moment;
			// HandleDataChanged moves them when the IDs change.
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.ColumnID_X) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.ColumnID_Y) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(this.HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
			// Non-line layers take their outline pens from the individual renderer, so its pen
			// changes also cause a redraw here.
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			// The automatic legend title is the layer name, so a rename may need a legend update.
			EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// The pre-event unhooks the old data columns, the post-event hooks the new ones.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// SetParameter fires the pre-event while _data still holds the old IDs and the
			// post-event after replacing it, so old columns are unhooked and new ones hooked.
			foreach (int columnID in new int[] { _data.ColumnID_X, _data.ColumnID_Y })
			{
				Column column = _layer.GetColumnByID(columnID) as Column;
				if (!postEvent)
					EventHub.Deregister(new EventHub.Listener(this.HandleEvents), column, EventHub.EventType.DataChanged);
				else
					EventHub.Register(new EventHub.Listener(this.HandleEvents), column, EventHub.EventType.DataChanged);
			}
			this.HandleEvents(ta, sender, type, postEvent, null);
		}

		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// No redraw happens for a deleted layer, a layer not visible at the current map scale,
			// or a layer whose active renderer is another one.
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
				return;
			if (type == EventHub.EventType.SymbolRedrawn)
				return;
			// A pen change from the individual renderer is redrawn by that renderer, since it owns
			// the outline pens.
			if (sender is IndividualRenderer)
				((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
			else
				this.RedrawOnEvent(ta, postEvent, args);
		}

		public override void Dispose()
		{
			// Listeners are removed before _data is cleared, so no event handler runs with null
			// data.
			EventHub.DeregisterAllForListener(this);
			_data = null;
			base.Dispose();
		}

		public override void Destroy()
		{
			Dispose();
		}

		protected override void BeginDraw()
		{
			// This must run before the index methods, which read these cached columns. A missing
			// ID gives null, which GetAxisIndex handles.
			_columnX = (Column)_layer.GetColumnByID(_data.ColumnID_X);
			_columnY = (Column)_layer.GetColumnByID(_data.ColumnID_Y);
		}

		protected override int GetBrushIndex(int objectIndex)
		{
			// Returns -1 for objects with a null value or a value outside the ranges.
			return GetCellIndex(_data, _columnX, _columnY, objectIndex);
		}

		/// <summary>
		/// On line layers the cell's pen; on other layers the outline pen of the individual
		/// renderer, or the single default pen InitPens sets up without one.
		/// </summary>
		public override int GetPenIndex(int objectIndex)
		{
			if (_layer.Type == LayerType.Line)
				return GetCellIndex(_data, _columnX, _columnY, objectIndex);
			if (_penRenderer != null)
				return _penRenderer.GetPenIndex(objectIndex);
			// Index 0 is the single default pen that InitPens sets up when the map layer has no
			// individual renderer.
			return 0;
		}

		internal override int GetSymbolIndex(int objectIndex)
		{
			return GetCellIndex(_data, _columnX, _columnY, objectIndex);
		}

		public override int InitPens(DrawManager dm)
		{
			if (_layer.Type == LayerType.Line)
				return base.InitPens(dm);
			// The first individual renderer on the map layer supplies the pens, so outline pen
			// indexes come from its pen table.
			foreach (ILayerRenderer renderer in _mapLayer.Renderers)
			{
				if (renderer is IndividualRenderer)
				{
					_penRenderer = (IndividualRenderer)renderer;
					return _penRenderer.InitPens(dm);
				}
			}
			_penRenderer = null;
			// The fallback sets up one default pen at index 0 and reports a count of 1.
			dm.InitPens(1);
			dm.SetupPen(0, PenDescription.CreateDefault());
			return 1;
		}

		/// <summary>
		/// DATA (a deep copy), RECTANGLE (object ID and map item: the symbol's layout rectangle)
		/// and LEGEND_DEFAULT_TEXTS (fills the given data).
		/// </summary>
		public override object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Each request runs in a transaction under a read lock; the finally block commits it
			// once the call ends.
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				switch (paramKey)
				{
					case "DATA":
						// A deep copy is returned, so callers cannot change this renderer's data
						// without going through SetParameter.
						return _data.DeepClone();
					case "RECTANGLE":
						{
							_layer.ReadLock(ta);
							// keys[0] is the object ID and keys[1] the map item; a null item falls
							// back to this map layer.
							IMapItem skinItem = (IMapItem)keys[1];
							if (skinItem == null) skinItem = _mapLayer;
							float scale = skinItem.Map.Scale;
							// For a MapMixin, the map scale is divided by its background scale
							// factor before the rectangle is computed.
							if (skinItem is MapMixin) scale /= skinItem.Map.BackgroundScaleFactor;
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex((int)keys[0]), skinItem, scale);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							// The caller's data object is filled in place and returned; this
							// renderer's own data is not touched.
							PortfolioRendererData data = (PortfolioRendererData)keys[0];
							FillLegendTexts(data, _layer);
							return data;
						}
				}
				// Unknown keys return null.
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				// The pre-event fires before _data changes, so HandleDataChanged can still find
				// and unhook the old columns.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						// The memento is saved before the data is replaced, so undo can bring back
						// the previous state.
						ta.SaveObjectMemento(this);
						// The data is cloned so that later changes to the caller's object do not
						// reach this renderer, and then normalized so the matrix sizes match the
						// ranges.
						_data = ((PortfolioRendererData)parameters[0]).DeepClone();
						Normalize(_data);
						if (_owner is Layout) // adjust fixation mode of pens and symbols
						{
							for (int x = 0; x < _data.CategoriesX.Length; x++)
								for (int y = 0; y < _data.CategoriesY.Length; y++)
								{
									// Passing by ref lets AdjustFixation change the stored pen and
									// symbol in place for every cell.
									_mapLayer.AdjustFixation(ref _data.Pens[x, y]);
									_mapLayer.AdjustFixation(ref _data.Symbols[x, y]);
								}
						}
						// The column IDs may have changed, so the cached columns are refreshed
						// before the lists are rebuilt.
						BeginDraw();
						UpdateParentAttributes();
						if (_data.AdjustLegendAutomatically)
							FillLegendTexts(_data, _layer);
						break;
				}
				// The post-event fires for any key, including unknown ones, and hooks the columns
				// named by the new IDs.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.PortfolioRenderer; }
		}

		public override int GetDataSize(object exportHints)
		{
			// The layer type is the style kind, the same one used when reading in the binary
			// constructor.
			return GetDataSize(_data, _layer.Type);
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			SaveData(bw, _data, _layer.Type, _owner.Project);
		}

		public override void TestRealloc(Dictionary<string, long> updates) { }

		private class Memento : IMemento
		{
			public int MemorySize
			{
				get
				{
					// Worked example for 3 X ranges and 2 Y ranges: 400 + 5 × 36 + 6 × (20 + 96 +
					// 176) = 2332. The per-cell sum is counted for every cell, whatever the layer
					// type.
					int size = 400; // struct sizeof and strings
					size += (Data.CategoriesX.Length + Data.CategoriesY.Length) * 36;
					size += Data.CategoriesX.Length * Data.CategoriesY.Length * (20 + 96 + 176);
					return size;
				}
			}

			public PortfolioRendererData Data;
		}

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			// A deep copy is taken so later edits do not change the saved state.
			memento.Data = _data.DeepClone();
			return memento;
		}

		public override void RestoreState(IMemento memento)
		{
			// The memento's data is taken over directly, and the lists are rebuilt from it.
			_data = ((Memento)memento).Data;
			UpdateParentAttributes();
		}

		public override bool LegendUpdate()
		{
			// Texts are replaced only when automatic legend text is switched on; true is returned
			// in both cases.
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				FillLegendTexts(_data, _layer);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
			}
			return true;
		}

		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			// Cells are read from the flat lists at x * ny + y, the same layout GetCellIndex uses.
			// Point layers and any other type take symbols.
			int ny = _data.CategoriesY.Length;
			return CreateLegendBlock(_data, _layer, delegate(int x, int y)
			{
				switch (_layer.Type)
				{
					case LayerType.Polygon: return new BrushLegendBlock(_brushes[x * ny + y]);
					case LayerType.Line: return new PenLegendBlock(_pens[x * ny + y]);
					default: return new SymbolLegendBlock(_symbols[x * ny + y], _owner.Project, true);
				}
			});
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			for (int x = 0; x < _data.Symbols.GetLength(0); x++)
				for (int y = 0; y < _data.Symbols.GetLength(1); y++)
				{
					// Bound symbol keys are remapped through the table. A key missing from the
					// Dictionary throws KeyNotFoundException. Every symbol cell is checked,
					// whatever the layer type.
					if (_data.Symbols[x, y].IsBound) // heed renumbering
						_data.Symbols[x, y].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
							keyRewriteTable[Tools.GetIntKey(_data.Symbols[x, y].SymbolKey)]);
				}
			// The lists are rebuilt so the flattened symbols carry the new keys.
			UpdateParentAttributes();
		}

		public override void UpdateReferences()
		{
			// Column references may have changed, so the cached columns are looked up again.
			BeginDraw();
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;
			XmlElement e = CreateXml(xmlDoc, "portfolioRenderer", _data, _layer.Type, (Project)_owner.Project);
			// Writing the symbols may change them through ref, so the flat lists are rebuilt to
			// match the matrix.
			UpdateParentAttributes();
			return e;
		}
	}
}
